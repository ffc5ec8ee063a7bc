/*
 * Serialized description of an inventory item given as a quest bonus, identified by tier, rareness
 * and group, with a flag telling whether the item comes sealed.
 */
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class InventoryItemQuestBonus
	{
		[JsonProperty("t")] public InventoryItemTier Tier;

		[JsonProperty("r")] public InventoryItemRareness Rareness;

		[JsonProperty("g")]
		public InventoryItemGroup Group;

		[JsonProperty("s")] public bool IsSealed;
	}
}
