/*
 * Builds the temporary storage cells like the main store, but also passes an expiry callback and
 * marks each state temporary so InventorySlotItem counts down the storage lifetime. Occupied
 * unlocked slots come first, ordered oldest issue time first. Every other temporary slot follows
 * in static order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class TemporaryStoreContext : SimpleContext
	{
		private Action<InventorySlotItem> _onSelected;
		private Action _onExpired;

		public readonly ContextList<InventorySlotItem> Slots = new ContextList<InventorySlotItem>();

		public void Set(UserReadContext user, Action<InventorySlotItem> onSelected, Action OnExpired)
		{
			_onSelected = onSelected;
			// Stored before Slots.Set enumerates the lazy GetSlots, which reads both callbacks.
			_onExpired = OnExpired;
			Slots.Set(user, GetSlots(user));
		}

		private IEnumerable<InventorySlotItem.State> GetSlots(UserReadContext user)
		{
			foreach(var slot in GetTemporaryInventorySlots(user))
			{
				yield return new InventorySlotItem.State
				{
					IsTemporary = true,
					SlotInfo = slot,
					OnClick = _onSelected,
					OnExpired = _onExpired,
					SlotKind = InventorySlotKind.TempStorage,
					GameData = user.RawGameData,
					IsCurrentUser = true
				};
			}
		}

		/// <summary>
		/// A slot goes to available only if the user has it, it is unlocked and it holds an item; a
		/// slot that is missing, locked or empty goes to paidFor.
		/// </summary>
		private static IEnumerable<InventorySlotInfo> GetTemporaryInventorySlots(UserReadContext user)
		{
			var available = new List<InventorySlotInfo>();
			var paidFor = new List<InventorySlotInfo>();

			foreach(var slot in StaticData.Current.InventoryData.GetSlots(InventorySlotKind.TempStorage))
			{
				var userSlot = user.Inventory.GetSlot(slot.Id);

				if(userSlot != null && !userSlot.Locked)
				{
					var inventoryItem = user.Inventory.GetInventoryItemBySlotId(slot.Id);

					if(inventoryItem != null)
					{
						available.Add(slot);
						continue;
					}
				}
				paidFor.Add(slot);
			}

			// OrderBy is stable, so equal issue times keep static order; each slot here held an
			// item when collected, so the lookup finds one.
			available = available.OrderBy(
															itemSlot =>
															{
																var item = user.Inventory.GetInventoryItemBySlotId(itemSlot.Id);
																return item.InventoryItemInfo.IssueTime;
															}).ToList();

			// With A empty, B issued at 12:00 and C issued at 09:00, the result is C, B, A.
			available.AddRange(paidFor);
			return available;
		}

		public void DeselectByCondition(Func<InventorySlotItem, bool> predicate)
		{
			foreach(var item in Slots.List.Where(predicate))
			{
				item.Deselect();
			}
		}
	}
}
