/*
 * Loads another alliance's data for a visit by wrapping two server commands and reporting through
 * one Notifier sequence. Execute looks up the alliance's note to find its segment, runs the inner
 * visit command, stores its result in Dto and updates the alliance notes from it. TryGetNotes then
 * fetches notes for any referenced users, alliances or towers not yet cached, and success is
 * signaled only after that fetch. Every path ends in exactly one call to OnOk or OnError, and each
 * of those also calls OnFinished.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceVisitCmd : WrapperCmd<AllianceVisitCmd.Output>
    {
        private readonly long _allianceId;


        public AllianceVisitCmd(long allianceId)
            : base("VisitAlliance")
        {
            _allianceId = allianceId;
        }


        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override void Execute()
        {
            Notifier.OnStarting();

            // The segment id comes only from the cached note, so without the note the visit cannot
            // be routed and fails with a null fault.
            AllianceNote note = AppModel.AllianceNotes[_allianceId];
            if (note == null)
            {
                Log.Error("AllianceVisitCmd: AllianceNote not finded command canceled;");
                OnError(null);
                return;
            }

            new RealAllianceVisitCmd(_allianceId, note.SegmentId)
                .SwitchNotifierToSyncMode()
                .IfOk(cmd =>
                          {
                              RealAllianceVisitCmd allianceCmd = (RealAllianceVisitCmd)cmd;

                              // Dto is set before any completion signal, so callers can read it
                              // once OnOk fires.
                              Dto = allianceCmd.Response.Dto;

                              AppModel.AllianceNotes.UpdateFromVisitData(Dto.AllianceId, Dto.GameData);
                          
                              // TryGetNotes returns true once it has started a fetch. Completion
                              // is then left to that fetch's callbacks, so OnOk must not also run
                              // here.
                              if(!TryGetNotes(allianceCmd))
                                  OnOk();
                          })
                .IfError(cmd =>
                             {
                                 OnError(cmd.Response.FaultDto);
                             }).Execute();
        }

        /// <summary>
        /// Collects the ids the visited alliance refers to that are missing from the user, alliance
        /// and location note caches. Example: two member ids with one already cached, and no
        /// unknown alliances or towers, give one user id, so a fetch is started and true is
        /// returned.
        /// </summary>
        private bool TryGetNotes( RealAllianceVisitCmd allianceCmd)
        {
            Output dto = allianceCmd.Response.Dto;
            List<long> unknownUserIds = AllianceWrapperReadOnly.GetKnownUserIds(dto.GameData).Where(userId => !AppModel.UserNotes.Contains(userId)).ToList();

            List<long> unknownAllianceIds = AllianceWrapperReadOnly.GetKnownAllianceIds(dto.GameData.KnownAllianceData).Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId)).ToList();

            List<long> unknownTowerIds = AllianceWrapperReadOnly.GetKnownTowerIds(dto.GameData.TowerData).Where(towerId => !AppModel.LocationNotes.Contains(towerId)).ToList();

            // When all three lists are empty there is nothing to fetch, and false tells the caller
            // to finish immediately.
            if (unknownUserIds.Count <= 0 && unknownAllianceIds.Count <= 0 && unknownTowerIds.Count <= 0)
                return false;

            new GetNotesCmd(unknownUserIds, unknownAllianceIds, unknownTowerIds, true, true, true)
                .SwitchNotifierToSyncMode()
                .IfOk(cmd =>
                          {
                              OnOk();
                          })
                .IfError(cmd =>
                 {
                     OnError(cmd.Response.FaultDto);
                 }).Execute();
            return true;
        }


        private void OnOk()
        {
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        private void OnError(FaultDto dto)
        {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }
        
        public class Output
        {
            [Json("i")]
            public long AllianceId;
            [Json("n")]
            public string Name;
            [Json("p")]
            public int RatingLevelPos;
            [Json("v")]
            public double RatingValue;
            [Json("d")]
            public AllianceGameData GameData;
            [Json("w")]
            public List<KnownAlliance> KnownAlliances;
        }

        public class RealAllianceVisitCmd : GameCmd<long, Output>
        {
            public RealAllianceVisitCmd(long allianceId, int segmentId)
            {
                Init("VisitAlliance", allianceId).SetSegment(segmentId);
            }

            protected override void OnOk(Output result) {} //Dto saved in wrapping command
        }
    }
}
