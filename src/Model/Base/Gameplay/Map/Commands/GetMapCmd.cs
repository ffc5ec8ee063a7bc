using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay.Map;

using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Locations.Notes;
namespace Assets.Model.Base.Gameplay.Map.Commands
{
    public class GetMapCmd : MapCmd
    {
        /// <summary>
        /// Loads users and locations in a rect. Blocks already known are served from the local
        /// caches.
        /// </summary>
        public GetMapCmd(MapRect rect)
            : base(rect, "GetMap", MapCacheTypeId.Map)
        {
        }

        protected override void SetResult()
        {
            var users = AppModel.UserNotes.GetByMapRect(Rect);
            var locations = AppModel.LocationNotes.GetByMapRect(Rect);
            Dto = new MapOutput
            {
                UserNotes = users,
                LocationNotes = locations
            };
        }
    }

    public class GetTowersMapCmd : MapCmd
    {
        public GetTowersMapCmd(MapRect rect)
            : base(rect, "GetTowersMap", MapCacheTypeId.TowersMap)
        {
        }

        /// <summary>
        /// Towers and cities only. The cities are appended to the tower list that is returned.
        /// </summary>
        protected override void SetResult()
        {
            var towers = AppModel.LocationNotes.GetTowersByMapRect(Rect);
            var cities = AppModel.LocationNotes.GetCitiesByMapRect(Rect);
            towers.AddRange(cities);
            Dto = new MapOutput
            {
                LocationNotes = towers
            };
        }
    }

    /// <summary>
    /// Shared flow for map loads: fill from cache if every block is known, otherwise request only
    /// the unknown blocks, then fetch unknown alliances.
    /// </summary>
    public abstract class MapCmd : WrapperCmd<MapOutput>
    {
        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public readonly MapRect Rect;
        readonly MapCacheTypeId _cacheId;
        readonly string _commandName;
        /// <summary>
        /// Set by TryLoadFromCache. After a server reply, these blocks are marked as known for this
        /// cache type.
        /// </summary>
        List<MapPos> _unknownBlocks;

        public class Input
        {
            [Json("b")]
            public List<MapPos> Blocks;
        }

        /// <summary>
        /// The raw server request. Its results reach the caches through UpdateCache, not through
        /// OnOk.
        /// </summary>
        class RealMapCmd : GameCmd<Input, MapOutput>
        {
            public RealMapCmd(string commandName, List<MapPos> unknownBlocks)
            {
                var input = new Input { Blocks = unknownBlocks };
                Init(commandName, input);
            }

            protected override void OnOk(MapOutput result)
            {            
            }
        }

        protected MapCmd(MapRect rect, string commandName, MapCacheTypeId cacheId)
            : base(commandName)
        {
            Rect = rect;
            _commandName = commandName;
            _cacheId = cacheId;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            // Runs off the calling thread. Notifications go through the sync-mode notifier.
            ThreadPool.QueueUserWorkItem(Start);
        }

        void Start(object o)
        {
            if (TryLoadFromCache())
            {
                return;
            }

            OnRequestStart();
            Log.InfoFormat("[{0}] start loading from server with Rect : {1}", Tag, Rect);

            new RealMapCmd(_commandName, _unknownBlocks)
            .SwitchNotifierToSyncMode()
            .IfOk(cmd =>
                {
                    var responseCmd = (RealMapCmd)cmd;
                    // The cache must be updated before SetResult, because SetResult reads the rect
                    // back from the caches rather than from the reply.
                    UpdateCache(responseCmd.Response.Dto);
                    SetResult();
                    if (TryGetUnknownAlliances())
                    {
                        return;
                    }
                    Notifier.OnOk();
                    Notifier.OnFinished();
                })
            .IfError(cmd =>
                {
                    FaultDto = cmd.Response.FaultDto;
                    Notifier.OnError();
                    Notifier.OnFinished();
                })
            .Execute();
        }

        protected abstract void SetResult();

        bool TryLoadFromCache()
        {
            // Unknown blocks are tracked separately for each cache type, so map and tower loads do
            // not mark each other's blocks as known.
            _unknownBlocks = AppModel.Map.GetUnknownBlocks(Rect, _cacheId);
            if (_unknownBlocks.Count == 0)
            {
                SetResult();
                if(TryGetUnknownAlliances())
                {
                    return true;
                }
                Notifier.OnOk();
                Notifier.OnFinished();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects alliance ids from both users and location occupants. Returns true when a
        /// request has started, and that request then finishes the command.
        /// </summary>
        bool TryGetUnknownAlliances()
        {
            List<long> unknownAlliances = new List<long>();
            foreach (var userNote in Dto.UserNotes ?? Enumerable.Empty<UserNote>() )
            {
                if (userNote.AllianceId != null && !AppModel.AllianceNotes.Contains((long)userNote.AllianceId))
                {
                    unknownAlliances.Add((long)userNote.AllianceId);
                }
            }

            foreach (var locationNote in Dto.LocationNotes ?? Enumerable.Empty<LocationNote>() )
            {
                if (locationNote.OccupantAllianceId != null &&
                    !AppModel.AllianceNotes.Contains((long) locationNote.OccupantAllianceId))
                {
                    unknownAlliances.Add((long) locationNote.OccupantAllianceId);
                }
            }
            if (unknownAlliances.Count > 0)
            {
                new AllianceGetNotesCmd(unknownAlliances, true)
                    .SwitchNotifierToSyncMode()
                    .IfOk(cmd =>
                    {
                        var allianceCmd = (AllianceGetNotesCmd)cmd;
                        AppModel.AllianceNotes.Update(allianceCmd.Response.Dto);
                        Notifier.OnOk();
                        Notifier.OnFinished();
                    })
                    .IfError(cmd =>
                    {
                        FaultDto = cmd.Response.FaultDto;
                        Notifier.OnError();
                        Notifier.OnFinished();
                    })
                    .Execute();
                return true;
            }

            return false;
        }

        void UpdateCache(MapOutput dto)
        {
            AppModel.Map.AddKnownBlocks(_unknownBlocks, _cacheId);
            AppModel.UserNotes.Update(dto.UserNotes);
            AppModel.LocationNotes.Update(dto.LocationNotes);
            AppModel.AllianceNotes.Update(dto.AllianceNotes);
        }

        Action<MapCmd> _onRequestStart;

        /// <summary>
        /// Only one handler is allowed. A second call, or a null argument, throws.
        /// </summary>
        public MapCmd IfRequestStart(Action<MapCmd> action)
        {
            if (action == null) throw new ArgumentNullException("action");
            if (_onRequestStart != null) throw new InvalidOperationException("OnRequestStart action is already set");

            _onRequestStart = action;
            return this;
        }

        /// <summary>
        /// The handler is posted to the main thread queue and is skipped when there is no queue.
        /// Any errors are logged and not passed on.
        /// </summary>
        void OnRequestStart()
        {
            if (_onRequestStart == null)
                return;

            try
            {
                var queue = AppModel.MainThread.EventQueue;
                if (queue != null)
                {
                    queue.Enqueue(Tag, _onRequestStart, this);
                }
                
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0}: notification error - {1}", Tag, e.Message), e);
            }
        }
    }
}
