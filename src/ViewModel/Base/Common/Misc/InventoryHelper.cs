using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Inventory;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.ViewModel.Base.Common.Misc {
	/// <summary>
	/// Maps item tier, rarity and effect kind to localized display texts.
	/// </summary>
	public static class InventoryHelper {
		/// <summary>
		/// A null tier yields an empty string; a tier outside Tier1 to Tier4 also yields empty,
		/// since no key is chosen.
		/// </summary>
		public static string GetTierTypeText(int? tierType) {
			if(tierType == null) {
				return string.Empty;
			}

			string description = string.Empty;

			switch((InventoryItemTier)tierType.Value) {
			case InventoryItemTier.Tier1:
				description = "forms-currentUser-inventoryItem-tier1";
				break;
			case InventoryItemTier.Tier2:
				description = "forms-currentUser-inventoryItem-tier2";
				break;
			case InventoryItemTier.Tier3:
				description = "forms-currentUser-inventoryItem-tier3";
				break;
			case InventoryItemTier.Tier4:
				description = "forms-currentUser-inventoryItem-tier4";
				break;
			}

			return !string.IsNullOrEmpty(description) ? Localizer.Instance.Localize(description) : string.Empty;
		}

		/// <summary>
		/// Rarities other than Common, Uncommon, Rare and Epic leave the key empty, so no lookup is
		/// made and an empty string comes back.
		/// </summary>
		public static string GetRarenessText(InventoryItemRareness rarenessType) {
			string description = string.Empty;

			switch(rarenessType) {
			case InventoryItemRareness.Common:
				description = "forms-formHero_inventoryControlDescription_Common";
				break;
			case InventoryItemRareness.Uncommon:
				description = "forms-formHero_inventoryControlDescription_Uncommon";
				break;
			case InventoryItemRareness.Rare:
				description = "forms-formHero_inventoryControlDescription_Rare";
				break;
			case InventoryItemRareness.Epic:
				description = "forms-formHero_inventoryControlDescription_Epic";
				break;
			}

			return !string.IsNullOrEmpty(description) ? Localizer.Instance.Localize(description) : string.Empty;
		}

		/// <summary>
		/// True picks the attack title, false the defensive one.
		/// </summary>
		public static string GetEffectTitle(bool attackBonusExistance) {
			return Localizer.Instance.Localize(attackBonusExistance ? "forms-troopsInfo-filterAttack" : "forms-unitInfo-troopsKindDefensice");
		}

		/// <summary>
		/// One row a troops group the item affects, with the bonus the item gives (attack when it
		/// has a base attack bonus, else defence). With showNextLevel the new value is the bonus at
		/// the next level while there is one; otherwise it repeats the current value.
		/// </summary>
		public static List<InventoryItemBonusListItem.Params> GetBonuses(SceneObject item, bool showNextLevel) {
			var info = item.Type.InventoryItemInfo;
			var current = InventoryWrapperReadOnly.GetInventoryItemPowerBonus(item);
			var next = showNextLevel && info.LevelInfos != null && item.Level + 1 < info.LevelInfos.Count
				? InventoryWrapperReadOnly.GetInventoryItemPowerBonus(item, item.Level + 1)
				: current;
			var isAttacking = item.InventoryItemInfo.BaseAttackBonus > 0;

			return (info.AffectedTroopsTypeIds ?? new List<int>())
				.Select(id => StaticData.GetObjectType(id))
				.Where(type => type != null && type.TroopsInfo != null)
				.Select(type => type.TroopsInfo.GroupId)
				.Distinct()
				.Select(group => new InventoryItemBonusListItem.Params {
					Group = group,
					IsAttacking = isAttacking,
					BonusValue = isAttacking ? current.AttackBonus : current.DefenseBonus,
					NewValue = isAttacking ? next.AttackBonus : next.DefenseBonus
				})
				.ToList();
		}
	}
}
