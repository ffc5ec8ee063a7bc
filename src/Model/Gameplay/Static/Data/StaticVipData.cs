using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
    /// <summary>
    /// VIP level table, looked up by level number.
    /// </summary>
    public class StaticVipData
    {
        [Json(Key = "l")]
        public List<VipLevelInfo> VipLevels;

        /// <summary>
        /// Returns null for a level that is not in the table, so callers must check before reading
        /// perks.
        /// </summary>
        public VipLevelInfo GetVipLevelInfo(int level)
        {
            return VipLevels.FirstOrDefault(v => v.Level == level);
        }
    }

    public class VipLevelInfo
    {
        [Json(Key = "l")]
        public int Level;

        /// <summary>
        /// Points needed to reach this level.
        /// </summary>
        [Json(Key = "p")]
        public int PointsToGet;

        /// <summary>
        /// With PointsForDayMax this gives the range of points granted per day.
        /// </summary>
        [Json(Key = "pl")]
        public int PointsForDayMin;

        [Json(Key = "pg")]
        public int PointsForDayMax;

        /// <summary>
        /// The acceleration and bonus values are fractional multipliers read as doubles.
        /// </summary>
        [Json(Key = "u")]
        public double UraniumProductionAcceleration;

        [Json(Key = "t")]
        public double TitaniteProductionAcceleration;

        [Json(Key = "m")]
        public double CreditsProductionAcceleration;

        [Json(Key = "s")]
        public double SpeedBonus;

        [Json(Key = "r")]
        public double RaidSpeedBonus;

        [Json(Key = "c")]
        public double CapacityBonus;

        [Json(Key = "a")]
        public double AttackBonus;

        [Json(Key = "d")]
        public double DefenseBonus;

        /// <summary>
        /// Whole-number bonuses add to the base limits, such as caravan capacity, quest counts and
        /// robberies.
        /// </summary>
        [Json(Key = "o")]
        public int CaravanCapacityBonus;

        /// <summary>
        /// These flags turn on automatic completion of daily and alliance quests at this level.
        /// </summary>
        [Json(Key = "i")]
        public bool DailyQuestAutoCompletionEnabled;

        [Json(Key = "e")]
        public bool AllianceQuestAutoCompletionEnabled;

        [Json(Key = "y")]
        public int DailyQuestCountBonus;

        [Json(Key = "z")]
        public int AllianceQuestCountBonus;

        [Json(Key = "w")]
        public int VipQuestCountBonus;

        [Json(Key = "b")]
        public int RobberyCountBonus;
    }
}
