using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;

namespace Assets.Model.Base.Gameplay.Map.Commands
{
    /// <summary>
    /// Chains radar locations, fresh notes when the radar came from cache, unknown alliances and
    /// own sites. Exactly one step ends the command.
    /// </summary>
    public class GetLocationsCmd : WrapperCmd<GetLocationsCmd.Output>
    {
        public GetLocationsCmd()
            : base("GetLocationsCmd")
        {
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            // Runs on a pool thread, because the inner commands are run in sync-notifier mode.
            ThreadPool.QueueUserWorkItem(Start);
        }

        void Start(object o)
        {
            var radarCmd = new GetRadarLocationsCmd();
            radarCmd.SwitchNotifierToSyncMode()
            .IfOk(cmd =>
            {
                var responseCmd = (GetRadarLocationsCmd)cmd;
                var mapOutput = responseCmd.Response.Value;
                Dto = new Output { Locations = mapOutput.LocationNotes };

                // Each helper returns true when it has started a follow-up request. That request
                // then carries on the chain and finishes the command, so the caller must return
                // and must not call OnOk as well.
                if (responseCmd.ResponseFromCache && GetFreshLocationNotes(mapOutput))
                    return;
                if (GetAllianceNotes(mapOutput.UserNotes))
                    return;
                if (GetOwnLoactions(Dto.Locations))
                    return;
                OnOk();
            })
            .IfError(cmd => OnError(cmd.Response.FaultDto))
            .Execute();
        }

        bool GetFreshLocationNotes(MapOutput output)
        {
            var locationIds = output.LocationNotes
                .Select(n => n.Id)
                .ToList();
            // With nothing to refresh the chain carries on right away in the caller.
            if (0 == locationIds.Count)
            {
                return false;
            }

            var cmd = new GetLocationNotesCmd(locationIds);
            cmd.SwitchNotifierToSyncMode()
            .IfOk(notesCmd =>
            {
                if (GetAllianceNotes(output.UserNotes))
                    return;
                if (GetOwnLoactions(Dto.Locations))
                    return;
                OnOk();
            })
            .IfError(notesCmd => OnError(notesCmd.Response.FaultDto))
            .Execute();
            return true;
        }

        bool GetAllianceNotes(List<UserNote> userNotes)
        {
            if (userNotes == null)
                return false;

            // Only alliance ids missing from the local cache are requested. The same id may appear
            // more than once.
            var unknownAlliances = userNotes
                .Where(u => u.AllianceId != null && !AppModel.AllianceNotes.Contains((long)u.AllianceId))
                .Select(u => (long)u.AllianceId)
                .ToList();
            if (unknownAlliances.Count <= 0)
                return false;
            var cmd = new AllianceGetNotesCmd(unknownAlliances, true);
            cmd.SwitchNotifierToSyncMode()
            .IfOk(allianceCmd =>
            {
                if (GetOwnLoactions(Dto.Locations))
                    return;
                OnOk();
            })
            .IfError(allianceCmd => OnError(allianceCmd.Response.FaultDto))
            .Execute();
            return true;
        }

        /// <summary>
        /// Collects the sites held by the current user. Static mines past TimeFound plus
        /// TimeToLiveDays are skipped, while dynamic mines are always kept.
        /// </summary>
        bool GetOwnLoactions(IEnumerable<LocationNote> locationNotes)
        {
            HashSet<long> ownLocations = null;
            foreach (var note in locationNotes)
            {
                if (note.OccupantUserId != AppModel.UserId)
                    continue;

                if (note.IsMine && !note.IsDynamicMine)
                {
                    var expiration = note.MineInfo.TimeFound.AddDays(note.MineInfo.TimeToLiveDays);
                    if (AppModel.ServerTime.UtcNow > expiration)
                        continue;
                }

                if (ownLocations == null)
                    ownLocations = new HashSet<long>();
                ownLocations.Add(note.Id);
            }

            if (ownLocations == null || ownLocations.Count == 0)
                return false;
            var ownCmd = new GetOwnLocationsCmd(ownLocations);
            ownCmd.SwitchNotifierToSyncMode()
            .IfOk(cmd =>
            {
                using (var read = AppModel.ReadUser())
                {
                    // Own sites are read back from the user's cache, which GetOwnLocationsCmd is
                    // expected to fill.
                    Dto.OwnLocations = read.Locations.CachedLocations;
                }

                OnOk();
            })
            .IfError(cmd => OnError(cmd.FaultDto))
            .Execute();
            return true;
        }

        /// <summary>
        /// Every path must end in exactly one of OnOk or OnError, so OnFinished fires only once.
        /// </summary>
        void OnOk()
        {
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        void OnError(FaultDto dto)
        {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }

        public class Output
        {
            public IEnumerable<LocationNote> Locations { get; set; }
            public IEnumerable<Location> OwnLocations { get; set; }
        }
    }
}
