/*
 * Drives one inventory slot cell. Set takes a State for the slot, stores its click and expiry
 * callbacks, fills the slot type or lock status by slot kind, and loads the slot's item through
 * SetItem. For the current user, Refresh and RefreshOnNormalized keep Timer updated from the
 * temporary-storage lifetime or the construction finish time. They stop normalized updates once
 * the countdown ends or the slot empties. OnSelect reports the click to the owning store, then
 * marks the cell selected or opens the unlock popup for a locked empty slot.
 */
using System;
using System.Globalization;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Inventory;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Gameplay.Shop;
using Assets.Model.Gameplay.Users.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class InventorySlotItem : RefreshableContext, ISettableContext2<InventorySlotItem.State>
	{
		/// <summary>
		/// Supplied by the owning store and invoked before this cell sets Selected.
		/// </summary>
		private Action<InventorySlotItem> _onSelected;
		private Action _onExpired;
		/// <summary>
		/// Kept so timer refreshes can resolve the slot's item again against the live user.
		/// </summary>
		private UserRef<SceneObject> _item;
		private bool _isCurrentUser;

		public readonly BoolProperty Locked = new BoolProperty();
		public readonly BoolProperty Selected = new BoolProperty();
		public readonly BoolProperty ContainsItem = new BoolProperty();
		public readonly BoolProperty ContainsChest = new BoolProperty();
		public readonly BoolProperty InProgress = new BoolProperty();
		public readonly BoolProperty IsDestruction = new BoolProperty();
		public readonly BoolProperty IsTemporary = new BoolProperty();
		public readonly BoolProperty UseHasLowLevel = new BoolProperty();
		public readonly BoolProperty CanBeSelected = new BoolProperty();
		public readonly BoolProperty IsClickable = new BoolProperty();

		public readonly IntProperty SlotType = new IntProperty();
		public readonly IntProperty FreeBoost = new IntProperty();
		public readonly IntProperty Rareness = new IntProperty();
		public readonly IntProperty ChestRace = new IntProperty();
		public readonly IntProperty InventoryItem = new IntProperty();
		public readonly StringProperty CurrentLevel = new StringProperty();
		public readonly StringProperty Timer = new StringProperty();

		public long InventoryItemId { get; private set; }

		public int SlotId { get; private set; }

		public void Deselect()
		{
			Selected.Set(false);
		}

		public void Set(UserReadContext user, State state)
		{
			if(state == null || state.GameData == null)
				return;

			switch(state.SlotKind)
			{
			case InventorySlotKind.Active:
				// Active slots show their first allowed item group one-based, so group 0 shows as
				// 1 and a slot with no groups shows 0.
				var type = state.SlotInfo.InventoryItemGroups.Count == 0 ? 0 : (int)state.SlotInfo.InventoryItemGroups[0] + 1;
				SlotType.Set(type);
				break;
			case InventorySlotKind.Storage:
			case InventorySlotKind.TempStorage:
				// Storage slots read their lock state from the snapshot's inventory data; a slot
				// absent there counts as unlocked.
				var slot = InventoryWrapperReadOnly.GetSlot(state.SlotInfo.Id, state.GameData.InventoryData);
				Locked.Set(slot != null && slot.Locked);
				break;
			default:
				break;
			}

			SlotId = state.SlotInfo.Id;
			IsTemporary.Set(state.IsTemporary);
			_onSelected = state.OnClick;
			_onExpired = state.OnExpired;
			_isCurrentUser = state.IsCurrentUser;
			IsClickable.Set(_isCurrentUser);
			// SetItem runs after _isCurrentUser is stored because it loads construction progress
			// only for the current user.
			SetItem(user, state.GameData, state.SlotInfo.Id);
			// Schedules a Refresh so the timer is computed right away.
			MarkAsDirty();
		}

		protected override void Refresh(UserReadContext user)
		{
			if(!_isCurrentUser)
				return;

			// Normalized updates are enabled only while something can count down: an item in
			// progress, or any content in a temporary slot.
			if(InProgress || IsTemporary && (ContainsChest || ContainsItem))
			{
				Subscriber.EnableOnNormalized(user);
			}

			SetTimer(user, _item.Get(user));
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if(!_isCurrentUser)
				return;

			// An emptied slot stops normalized updates; SetTimer then clears the timer and
			// InProgress.
			if(_item.IsNull)
				Subscriber.DisableOnNormalized();

			SetTimer(user, _item.Get(user));
		}

		private void SetTimer(UserReadContext user, SceneObject so)
		{
			// Cleared first, so every path below that has no countdown leaves the timer blank.
			Timer.Set(string.Empty);

			if(so == null)
			{
				InProgress.Set(false);
				return;
			}

			if(IsTemporary)
			{
				var storageTime = AppModel.Settings.Features.Inventory.StorageTime;
				// Issue time plus the configured storage time, minus the current normalized time;
				// issued at 10:00 with 24 hours of storage, at 09:00 the next day 1 hour remains.
				var timeRemains = so.InventoryItemInfo.IssueTime.Add(storageTime) - user.Normalization.Time;

				if(timeRemains.TotalSeconds <= 0)
				{
					// Expiry stops normalized updates before the store's expiry callback runs.
					Subscriber.DisableOnNormalized();

					if(_onExpired != null)
						_onExpired();
				}
				else
				{
					Timer.Set(FormatHelper.GetDateTimeString(timeRemains, DateFormatModes.Short));
				}
			}
			else if(so.ConstructionInfo.ConstructionFinishTime.HasValue)
			{
				var time = so.ConstructionInfo.ConstructionFinishTime - user.Normalization.Time;

				if(time.Value.TotalSeconds <= 0)
				{
					Subscriber.DisableOnNormalized();
				}
				else
				{
					Timer.Set(FormatHelper.GetDateTimeString(time.Value, DateFormatModes.Short));
					// FreeBoost becomes 1 once the remaining minutes are at or under
					// ShopWrapperReadOnly.FreeBoostMinutes, otherwise 0.
					FreeBoost.Set(time.Value.TotalMinutes <= ShopWrapperReadOnly.FreeBoostMinutes ? 1 : 0);
				}
			}
			else
			{
				Subscriber.DisableOnNormalized();
			}
		}

		protected void SetItem(UserReadContext user, UserGameData gameData, int slotId)
		{
			var inventoryData = gameData.InventoryData;
			var item = user.Inventory.GetInventoryItemBySlotId(slotId, inventoryData);

			ContainsChest.Set(item != null && item.InventoryItemInfo.Sealed);
			ContainsItem.Set(item != null && !item.InventoryItemInfo.Sealed);
			// Compares against the snapshot's account level, and stays false for a sealed chest.
			UseHasLowLevel.Set(item != null && gameData.Account.Level < item.InventoryItemInfo.MinUserLevel && !ContainsChest);
			_item = UserRef.Make(user, item);

			if(item == null)
				return;

			if(!item.InventoryItemInfo.Sealed)
			{
				// Level 0 shows as blank.
				CurrentLevel.Set(item.Level != 0 ? item.Level.ToString(CultureInfo.InvariantCulture) : string.Empty);

				if(_isCurrentUser)
					SetItemProgress(item);

				InventoryItem.Set(item.TypeId);

				// Returning here leaves Rareness, CanBeSelected and InventoryItemId at their
				// earlier values.
				if(item.Type == null)
					return;

				Rareness.Set((int)item.Type.InventoryItemInfo.Rareness);
			}
			else
			{
				// Sealed items are chests; ChestRace is the number of troop groups the chest
				// affects.
				var chest = user.Inventory.GetSealedDataById(item.Id, inventoryData);

				Rareness.Set((int)chest.Rareness);
				ChestRace.Set(chest.AffectedTroopsGroups.Count);
			}

			// Unlike UseHasLowLevel, this check uses the live user's experience level.
			var userLevelLow = user.Experience.Level < item.InventoryItemInfo.MinUserLevel;
			// A cell is selectable only when it holds an unsealed item that is not in progress and
			// the user level reaches the item's minimum.
			CanBeSelected.Set(ContainsItem && !InProgress && !ContainsChest && !userLevelLow);

			InventoryItemId = item.Id;
		}

		protected void SetItemProgress(SceneObject item)
		{
			InProgress.Set(item.InProgress);

			// An in-progress item schedules a Refresh so its construction timer starts.
			if(InProgress)
				MarkAsDirty();

			IsDestruction.Set(InProgress && item.ConstructionInfo.IsDestruction);
		}

		public void OnSelect()
		{
			if(_onSelected != null)
				_onSelected(this);

			// The callback has already run, so the store can clear other selections before this
			// one is marked.
			if(ContainsChest || ContainsItem)
			{
				Selected.Set(true);
			}
			else if(Locked)
			{
				AppViewModel.Popups.Open(PopupType.InventorySlotsUnlockPopup);
			}
		}

		public void OnBoost()
		{
			// Boosting goes through the same selection path.
			OnSelect();
		}

		/// <summary>
		/// GameData is the snapshot used for lock state, item lookup and the account-level check,
		/// while timers and the experience check read the user passed alongside.
		/// </summary>
		public class State
		{
			public bool IsTemporary;
			public InventorySlotInfo SlotInfo;
			public Action<InventorySlotItem> OnClick;
			public Action OnExpired;
			public InventorySlotKind SlotKind;
			public UserGameData GameData;
			public bool IsCurrentUser;
		}
	}
}
