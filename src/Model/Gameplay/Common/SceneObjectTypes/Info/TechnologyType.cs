using System;
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Serialization;
using Resources = Assets.Model.Gameplay.Common.Resources;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// IsBlockedForeTrade is the JSON "b" value as sent, and null means not set.
    /// </summary>
    [Serializable]
    public class TechnologyTypeInfo : ILeveledTypeInfo<TechnologyLevelInfo>
    {
        [Json("de")]
        public LocalizedText BonusDescription;

        [Json("ud")]
        public LocalizedText UpgradeDescription;

        [Json("b")]
        public bool? IsBlockedForeTrade;

        [Json("lc")]
        public TechnologyLevelInfo[] LevelInfos { get; set; }
    }

    /// <summary>
    /// Caravan fields here add large caravans on top of the small ones granted elsewhere, as the
    /// existing comment says.
    /// </summary>
    [Serializable]
    public class TechnologyLevelInfo
    {
        [Json("b")]
        public Dictionary<int, int> TroopsBonus;
        
        // Бонус к грузоподъемности транспортной линии
        // Технология "Транспортные корпорации"
       
        // CaravanQuantity - количество 'больших' караванов, которые можно запустить одновременно, помимо 'малых',
        // создаваемых по технологии BaseCaravanQuantity
        [Json("f")]
        public int? CaravanQuantity;

        // CaravanCapacityPercent - в процентах (At least 100% */
        [Json("g")]
        public int? CaravanCapacityPercent;

        // CaravanSpeed - в процентах (At most 100% */
        [Json("h")]
        public int? CaravanSpeed;
        [Json("u")]
        public MovingUnitCount UnitCountLimitBonus;
        [Json("a")]
        public ArmySize ArmySizeLimitBonus;

        /// <summary>
        /// Resources a dynamic mine yields an hour at this level.
        /// </summary>
        [Json("dm")]
        public Resources DynamicResourceMiningSpeedPerHour;

        /// <summary>
        /// Inventory bonuses in percent, by item tier: faster powdering, and more dust from it.
        /// </summary>
        [Json("ip")]
        public Dictionary<int, double> InventoryPowderSpeedBonus;

        [Json("id")]
        public Dictionary<int, double> InventoryDustBonus;

        // The keys "rp", "qr" and "qg" are this build's choice (no copy holds them).
        /// <summary>
        /// Extra resources an hour that this level adds to production.
        /// </summary>
        [Json("rp")]
        public Resources ResourceProductionBonusPerHour;

        /// <summary>
        /// Bonus to daily quest resource rewards and gem drop rate, as fractions (0.25 is 25%).
        /// </summary>
        [Json("qr")]
        public double DailyQuestsResourceBonuses;

        [Json("qg")]
        public double DailyQuestsGemDropRate;
    }

    public class MovingUnitCount
    {
        [Json("a")] public int AttackCount;

        [Json("c")] public int CaravansCount;

        [Json("r")] public int ReconCount;
    }

    public class ArmySize
    {
        [Json("s")]
        public int SingleLimit;

        [Json("c")]
        public int CooperativeMineLimit;

        [Json("e")]
        public int[] EmitterLimits;

        // The key "a" is this build's choice (no copy holds it).
        [Json("a")]
        public int AllianceCityLimit;
    }
}
