/*
 * Serializable statistics for one location, each field bound to a short JSON key through
 * JsonAttribute. Per-user counters sit in nested UserStats records held in a dictionary keyed by a
 * long id. Location-wide totals and troop data sit on the outer class. The nested Losses record is
 * reused for a user's attack and defense losses and for the location-wide LossesFromTowerGuard.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Locations {
    public class LocationStatsData {
        /// <summary>
        /// Pairs a percentage with a troop set. The same shape serves all three loss fields, so
        /// changing it changes each of them.
        /// </summary>
        public class Losses {
            [JsonAttribute("p")]
            public double Percents;
            
            [JsonAttribute("l")]
            public Troops.Troops Troops;
        }

        public class UserStats {
            [JsonAttribute("b")] 
            public int BattlesCount;
            
            [JsonAttribute("o")] 
            public int OccupationCount;

            [JsonAttribute("so")]
            public int OccupationSuccessfullCount;

            [JsonAttribute("i")]
            public int IntelligenceCount;

            [JsonAttribute("si")]
            public int IntelligenceSuccessfullCount;
                
            [JsonAttribute("d")]
            public int DefenseCount;

            [JsonAttribute("sd")]
            public int DefenseSuccessfullCount;

            [JsonAttribute("ta")] 
            public Losses AttackLosses;

            [JsonAttribute("tl")] 
            public Losses DefenseLosses;

            [JsonAttribute("c")]
            public int CollectionsCount;

            [JsonAttribute("r")]
            public double CollectedResources;

            [JsonAttribute("a")]
            public List<int> ArtifactsIssued;
        }

        [JsonAttribute("b")]
        public int BattlesCount;

        /// <summary>
        /// Keys are long ids and values are the nested per-user records. Nothing here creates
        /// entries, so a lookup for an id that was not deserialized finds nothing.
        /// </summary>
        [JsonAttribute("s")]
        public Dictionary<long, UserStats> UserStatsById;

        [JsonAttribute("a")]
        public double AntigenGained;

        [JsonAttribute("t")]
        public double AntigenSent;

        [JsonAttribute("r")]
        public double AntigenReceived;

        [JsonAttribute("x")]
        public double AntigenSpent;

        [JsonAttribute("p")] 
        public double AntigenReceivedPenalty;
        
        [JsonAttribute("m")] 
        public Troops.Troops TroopsMutated;

        [JsonAttribute("l")]
        public Losses LossesFromTowerGuard;
    }
}
