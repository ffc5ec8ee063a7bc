/*
 * Builds the key list shown for one chest type. Set maps the chest index to a required-technology
 * id and refills Keys from the user's black-market inventory. Each item whose key data requires
 * that technology becomes one InventoryKeyItemContext entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class InventoryChestItemContext : SimpleContext, ISettableContext2<int>
	{
		public readonly ContextList<InventoryKeyItemContext> Keys = new ContextList<InventoryKeyItemContext>();
		public readonly StringProperty ChestType = new StringProperty();

		public void Set(UserReadContext user, int type)
		{
			// ChestType shows the index one-based, so type 0 displays as 1.
			ChestType.Set(type + 1);

			// Any type outside 0 to 3 keeps -1, so only keys whose RequiredTechnology is -1 would
			// match.
			var techId = -1L;

			switch(type)
			{
			case 0:
				techId = 1058L;
				break;
			case 1:
				techId = 1062L;
				break;
			case 2:
				techId = 1065L;
				break;
			case 3:
				techId = 1070L;
				break;
			}

			Keys.Set(SetKeys(user, techId, type));
		}

		private IEnumerable<InventoryKeyItemContext.Params> SetKeys(UserReadContext user, long techId, int type)
		{
			var inventoryItems = user.Inventory.GetInventoryItemsBlackMarket();

			// Chest items themselves and entries whose key rareness is None are skipped; the rest
			// must require exactly techId.
			var keys = inventoryItems.Where(i => !i.IsInventoryChestItem && i.InventoryKeyData.Rareness != InventoryItemRareness.None && i.InventoryKeyData.RequiredTechnology == techId);

			foreach(var item in keys)
			{
				// Rarity is the enum's integer value; the chest index is passed on as Type, which
				// InventoryKeyItemContext stores in KeyRace.
				var rarity = (int)item.InventoryKeyData.Rareness;
				var quantity = item.InventoryKeyData.ItemCount;

				yield return new InventoryKeyItemContext.Params
				{
					Rarity = rarity, Quantity = quantity, Type = type
				};
			}
		}
	}
}
