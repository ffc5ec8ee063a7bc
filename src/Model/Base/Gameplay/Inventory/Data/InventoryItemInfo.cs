using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Inventory.Data
{
    /// <summary>
    /// The inventory part of one item the user owns: where it lies, when it was given, whether it
    /// is still a sealed chest, and its own rolled base bonuses.
    /// </summary>
    public class InventoryItemInfo
    {
        [Json("s")] public int? SlotId;
        [Json("t")] public DateTime IssueTime;
        [Json("c")] public bool Sealed;
        [Json("a")] public double BaseAttackBonus;
        [Json("d")] public double BaseDefenseBonus;
    }
}
