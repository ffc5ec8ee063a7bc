/*
 * Serialized message counters of an alliance: the last send date, and the daily counts for the
 * leader and for deputies.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceMessageData {
        [Json("t")] public DateTime MessageSentDate;
        [Json("l")] public int LeaderDailyMessagesSent;
        [Json("d")] public int DeputiesDailyMessagesSent;
    }
}
