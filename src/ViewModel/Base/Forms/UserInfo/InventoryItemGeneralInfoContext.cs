/*
 * Fills the display properties for one inventory item from the user's inventory and the static
 * slot data. Set does nothing if the item or its slot description cannot be found, so the previous
 * values stay in place.
 */
namespace Assets.ViewModel.Base.Forms.UserInfo {
    using System;
    using System.Globalization;
    using System.Linq;
    using Assets.Model.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Common.SceneObjects;
    using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Model.Base.Gameplay.Inventory.Data;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Gameplay.Static;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Misc;
    using Assets.ViewModel.Common.Misc;

    /// <summary>
    /// The properties are populated only by Set. Nothing refreshes them on its own.
    /// </summary>
    public class InventoryItemGeneralInfoContext : SimpleContext {
        public readonly ContextList<InventoryItemBonusListItem> Bonuses = new ContextList<InventoryItemBonusListItem>();
        public readonly BoolProperty EffectType = new BoolProperty();
        public readonly BoolProperty InProgress = new BoolProperty();
        public readonly IntProperty RarenessIndex = new IntProperty();
        public readonly StringProperty CurrentLevel = new StringProperty();
        public readonly StringProperty InventoryItem = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Rareness = new StringProperty();
        public readonly StringProperty EffectTitle = new StringProperty();
        public readonly StringProperty TierText = new StringProperty();
        public InventoryItemGeneralInfoContext() {
        }

        public void Set(Assets.Model.Gameplay.UserReadContext user, long itemId) {
            var inventoryItem = user.Inventory.GetInventoryItem(itemId);
            if (inventoryItem == null) {
                return;
            }

            // The slot description is looked up by the slot's id in the static inventory data. It
            // acts only as a guard, because none of its fields are read.
            var slot = user.Inventory.GetSlotByInventoryItemId(inventoryItem.Id);
            var inventorySlotInfo = StaticData.Current.InventoryData.InventorySlots.FirstOrDefault(s => s.Id == slot.Id);
            if (inventorySlotInfo == null) {
                return;
            }

            // Level 0 is shown as an empty string rather than "0".
            this.CurrentLevel.Set(inventoryItem.Level != 0 ? inventoryItem.Level.ToString(CultureInfo.InvariantCulture) : string.Empty);
            this.Bonuses.Set(InventoryHelper.GetBonuses(inventoryItem, false));
            this.InventoryItem.Set(inventoryItem.TypeId);
            this.Name.Set(inventoryItem.Type.Name);
            this.InProgress.Set(inventoryItem.InProgress);
            // EffectType is true only when the base attack bonus is positive. The effect title is
            // derived from this same flag.
            var effectType = inventoryItem.InventoryItemInfo.BaseAttackBonus > 0;
            this.EffectType.Set(effectType);
            this.EffectTitle.Set(InventoryHelper.GetEffectTitle(effectType));
            // Rareness and tier come from the item's type info, not from the item's own
            // InventoryItemInfo, which supplies the attack bonus above.
            this.RarenessIndex.Set((int)inventoryItem.Type.InventoryItemInfo.Rareness);
            this.TierText.Set(InventoryHelper.GetTierTypeText(inventoryItem.Type.InventoryItemInfo.RequiredTier));
            this.Rareness.Set(InventoryHelper.GetRarenessText(inventoryItem.Type.InventoryItemInfo.Rareness));
        }
    }
}
