using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
    /// <summary>
    /// A mission the whole alliance works on: its members gather points of one kind until DateTo;
    /// each step of the static step table reached is a reward.
    /// </summary>
    public class AllianceMission
    {
        // Keys chosen in the style of the sibling alliance keys; no copy shows them.
        [Json("i")] public long Id;
        [Json("t")] public AllianceMissionStatsType StatsType;
        [Json("s")] public AllianceMissionState MissionState;
        [Json("d")] public DateTime DateTo;

        /// <summary>
        /// The points the alliance has gathered.
        /// </summary>
        [Json("v")] public double Value;

        /// <summary>
        /// How many steps have been reached.
        /// </summary>
        [Json("c")] public int LastCompletedStep;

        /// <summary>
        /// The points each member has gathered, by user id.
        /// </summary>
        [Json("u")] public Dictionary<long, double> UsersProgress;
    }

    /// <summary>
    /// The user's own record of an alliance mission.
    /// </summary>
    public class AllianceMissionForUser
    {
        [Json("i")] public long Id;
        [Json("a")] public long AllianceId;
        [Json("s")] public AllianceMissionState State;
    }
}
