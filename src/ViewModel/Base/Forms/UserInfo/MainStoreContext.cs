/*
 * Builds the cells of the main storage. Set stores the selection callback, then fills Slots with
 * one InventorySlotItem per static slot of kind Storage. Each cell gets that callback and the
 * user's raw game data, and is treated as the current user's. DeselectByCondition lets the
 * callback's owner clear selection on chosen cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class MainStoreContext : SimpleContext
	{
		private Action<InventorySlotItem> _onSelected;

		public readonly ContextList<InventorySlotItem> Slots = new ContextList<InventorySlotItem>();

		public void Set(UserReadContext user, Action<InventorySlotItem> onSelected)
		{
			_onSelected = onSelected;
			Slots.Set(user, GetSlots(user));
		}

		private IEnumerable<InventorySlotItem.State> GetSlots(UserReadContext user)
		{
			// The sequence is lazy, so _onSelected must be stored before Slots.Set enumerates it;
			// it is read as each state is built.
			foreach(var slot in StaticData.Current.InventoryData.InventorySlots.Where(s => s.Kind == InventorySlotKind.Storage))
			{
				yield return new InventorySlotItem.State
				{
					SlotInfo = slot,
					OnClick = _onSelected,
					SlotKind = InventorySlotKind.Storage,
					GameData = user.RawGameData,
					IsCurrentUser = true
				};
			}
		}

		public void DeselectByCondition(Func<InventorySlotItem, bool> predicate)
		{
			// Only Selected changes; the predicate decides which cells, for example every cell
			// except the one just clicked.
			foreach(var item in Slots.List.Where(predicate))
			{
				item.Deselect();
			}
		}
	}
}
