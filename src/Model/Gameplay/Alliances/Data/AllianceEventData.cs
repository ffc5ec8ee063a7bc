/*
 * Serialized event statistics of an alliance, split into lists of active and finished records,
 * each naming another alliance.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceEventData {
        [Json("w")] public List<AllianceEventsStatistics> ActiveEvents;
        [Json("c")] public List<AllianceEventsStatistics> FinishedEvents;
    }

    /// <summary>
    /// One statistic of a given type, holding the value for the current alliance and the value for
    /// the opposite alliance.
    /// </summary>
    public class EventStatisticsValue {
        [Json("t")] public WarStatisticsType Type;
        [Json("c")] public double CurrentAllianceValue;
        [Json("o")] public double OppositAllianceValue;
    }

    public class AllianceEventsStatistics {
        [Json("i")] public long AllianceId;
        [Json("t")] public KnownAllianceType RelationsType;
        [Json("b")] public DateTime StartDate;
        /// <summary>
        /// EndDate and both total scores are nullable, so they may be absent from a record.
        /// </summary>
        [Json("e")] public DateTime? EndDate;
        [Json("s")] public List<EventStatisticsValue> Values;
        [Json("o")] public double? OwnTotalScores;
        [Json("d")] public double? OppositTotalScores;
    }
}
