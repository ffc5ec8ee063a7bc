/*
 * Serialized entry for one alliance member: user id, rank, two capability flags, state, optional
 * dates, map position, and troop statistics for the current week and the previous one.
 */
using System;
using Assets.Model.Gameplay.Map;
using Assets.Serialization;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceMember {
        [Json("u")] public long UserId;
        [Json("r")] public AllianceMemberRankId RankId;
        [Json("c")] public bool CanUseAntigen;
        [Json("d")] public bool CanMakeDiplomaticDecision;
        [Json("s")] public AllianceMemberState State;
        /// <summary>
        /// The three dates are nullable and may be absent.
        /// </summary>
        [Json("l")] public DateTime? LastVisitDate;
        [Json("w")] public DateTime? StatsTime;
        [Json("j")] public DateTime? JoinDate;
        [Json("m")] public MapPos MapPos;
        [Json("z")] public AllianceUserTroopsStats UserTroopsStats;
        [Json("y")] public AllianceUserTroopsStats UserTroopsStatsLastWeek;
    }
}
