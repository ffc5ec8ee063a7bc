/*
 * Holds VIP levels from JSON. Each VipLevelInfo gives the points needed and a daily points range.
 * It also gives production accelerations for uranium, titanite and credits, and speed, raid, mine,
 * capacity, attack and defense bonuses. Finally it has caravan and robbery bonuses, quest
 * auto-completion flags, and quest count bonuses.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
    public class StaticVipData
    {
        [Json("l")]
        public List<VipLevelInfo> VipLevels;

        /// <summary>
        /// Matches on the Level field rather than list position, so entries may come in any order.
        /// It returns the first entry with that level, or null when none has it.
        /// </summary>
        public VipLevelInfo GetVipLevelInfo(int level)
        {
            return VipLevels.FirstOrDefault(v => v.Level == level);
        }
    }

    public class VipLevelInfo
    {
        [Json("l")]
        public int Level;

        [Json("p")]
        public int PointsToGet;

        [Json("pl")]
        public int PointsForDayMin;

        [Json("pg")]
        public int PointsForDayMax;

        [Json("u")]
        public double UraniumProductionAcceleration;

        [Json("t")]
        public double TitaniteProductionAcceleration;

        [Json("m")]
        public double CreditsProductionAcceleration;

        [Json("s")]
        public double SpeedBonus;

        [Json("r")]
        public double RaidSpeedBonus;

        [Json("dm")]
        public double DynamicMineSpeedBonus;

        [Json("c")]
        public double CapacityBonus;

        [Json("a")]
        public double AttackBonus;

        [Json("d")]
        public double DefenseBonus;

        [Json("o")]
        public int CaravanCapacityBonus;

        [Json("i")]
        public bool DailyQuestAutoCompletionEnabled;

        [Json("e")]
        public bool AllianceQuestAutoCompletionEnabled;

        [Json("y")]
        public int DailyQuestCountBonus;

        [Json("z")]
        public int AllianceQuestCountBonus;

        [Json("w")]
        public int VipQuestCountBonus;

        [Json("b")]
        public int RobberyCountBonus;
    }
}
