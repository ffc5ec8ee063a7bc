/*
 * Fetches full data for one alliance, routed to the segment in its cached note, and stores the
 * member notes from the reply in the shared user note cache. The rest of the reply, including
 * rating, relationship data and troop statistics, is left to the caller.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class GetAllianceCmd : GameCmd<long, GetAllianceCmd.Output>
    {
        public GetAllianceCmd(long allianceId)
        {
            var note = AppModel.AllianceNotes[allianceId];
            // Without a cached note the segment falls back to 0 instead of failing.
            var segmentId = note == null?0 : note.SegmentId;
            Init("GetAlliance", allianceId).SetSegment(segmentId);
        }


        protected override void OnOk(Output result)
        {
            AppModel.UserNotes.Update(result.UserNotes);
        }


        public class Output
        {
            [Json("i")]
            public long AllianceId;
            [Json("n")]
            public string Name;
            [Json("d")]
            public AllianceGameData AllianceData;
            [Json("u")]
            public List<UserNote> UserNotes;
            [Json("p")]
            public int RatingLevelPos;
            [Json("v")]
            public double RatingValue;
            [Json("w")]
            public KnownAllianceData KnownAllianceData;
            [Json("z")]
            public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUnitsStats;
            [Json("m")]
            public Dictionary<long, AllianceUserTroopsStats> UserTroopsStats;
            [Json("b")]
            public Dictionary<long, AllianceUserTroopsStats> UserTroopsStatsLastWeek;
        }
    }
}
