using System.Collections.Generic;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// What a kind of inventory item is: its group, rareness, the troops it strengthens and its
    /// bonuses by level.
    /// </summary>
    public class InventoryItemTypeInfo : ILeveledTypeInfo<InventoryItemLevelInfo>
    {
        [Json("g")] public InventoryItemGroup Group;
        [Json("r")] public InventoryItemRareness Rareness;
        [Json("t")] public int? RequiredTier;
        [Json("u")] public int MinUserLevel;
        [Json("a")] public List<int> AffectedTroopsTypeIds;
        [Json("ma")] public double MinBaseAttackBonus;
        [Json("md")] public double MinBaseDefenseBonus;

        [Json("li")]
        public InventoryItemLevelInfo[] LevelInfos { get; private set; }
    }

    public class InventoryItemLevelInfo
    {
        [Json("a")] public double AttackBonus;
        [Json("d")] public double DefenseBonus;
        [Json("p")] public double PowderDustAmount;
    }
}
