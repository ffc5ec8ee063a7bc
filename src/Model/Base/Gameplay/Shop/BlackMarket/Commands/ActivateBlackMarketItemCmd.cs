/*
 * Activates one, several or all held items of a single black-market type. Validate checks the
 * request against the user's holdings and caches the item type and count. PreEdit applies the item
 * through the wrapper and removes the used items, recording each one. Edit reconciles the removed
 * count with the output's Count and then applies the boost end time, gems, worker update and
 * notification. Undo re-adds the recorded items and reverses the activation. The cached fields
 * link these steps, so Validate has to run before the others.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Json = Assets.Serialization;
using JetBrains.Annotations;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
	public class ActivateBlackMarketItemCmd : UserEditCmd<ActivateBlackMarketItemCmd.Input, ActivateBlackMarketItemCmd.Output>
	{
		/// <summary>
		/// Serialized with one-letter keys. The constructors always set Count, and ActivateAll
		/// replaces it with the full held count.
		/// </summary>
		public class Input
		{
			[Json.Json("i")]
			[UsedImplicitly]
			public int TypeId;

			[Json.Json("l")]
			[UsedImplicitly]
			public bool ActivateAll;

			[Json.Json("c")]
			[UsedImplicitly]
			public int? Count;
		}

		public class Output
		{
			[Json.Json("a")]
			[UsedImplicitly]
			public int? Count;

			[Json.Json("b")]
			[UsedImplicitly]
			public MininBoostActivationResult MininBoostActivationResult;

			[Json.Json("c")]
			[UsedImplicitly]
			public ChestActivationResult ChestActivationResult;

			[Json.Json("f")]
			[UsedImplicitly]
			public UserPrize StaticBonusPackActivationResult;
		}

		public class ChestActivationResult
		{
			[Json.Json("g")]
			[UsedImplicitly]
			public List<SceneObject> Gems;
		}

		public class MininBoostActivationResult
		{
			[Json.Json("u")]
			[UsedImplicitly]
			public DateTime? Until;
		}

		/// <summary>
		/// itemType and countToActivate are set in Validate; activationState and removedItems are
		/// set in PreEdit for later use by Edit and Undo.
		/// </summary>
		private BlackMarketItem itemType;
		private List<UserBmiData> removedItems;
		private ItemUndoState activationState;
		private int countToActivate;

		public ActivateBlackMarketItemCmd(int typeId, int count = 1) : this(typeId, false, count)
		{
		}

		public ActivateBlackMarketItemCmd(int typeId, bool activateAll) : this(typeId, activateAll, 1)
		{
		}

		public ActivateBlackMarketItemCmd(int typeId, bool activateAll, int count)
		{
			this.EventCategory = EventCategory.Shop;
			Init("BlackMarket.ActivateItem", new Input { TypeId = typeId, ActivateAll = activateAll, Count = count });
		}

		/// <summary>
		/// ActivateAll is only accepted for chest items. The count is either the requested Count
		/// or, with ActivateAll, every held item, and it must be between 1 and the held count.
		/// </summary>
		protected override void Validate(UserReadContext user, Input input)
		{
			if (!user.BlackMarket.HasItems(input.TypeId))
			{
				throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem,
				                         "Threre is no item with such id");
			}
			this.itemType = StaticData.Current.BlackMarketData.GetType(input.TypeId);
			if (this.itemType == null)
			{
				throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Cannot find item type");
			}

			if (input.ActivateAll && this.itemType.ChestData == null)
			{
				throw new NotSupportedException("ActivateAll supported only for gems");
			}

			this.countToActivate = !input.ActivateAll ? input.Count.Value : user.BlackMarket.GetItemsCount(input.TypeId);

			int actualItemsCount = user.BlackMarket.GetItemsCount(input.TypeId);
			if (actualItemsCount < this.countToActivate || this.countToActivate <= 0)
			{
				throw new ClientLogicException(ErrorCode.BlackMarket_CannotActivateBoughtItem, "Item not found");
			}
		}

		/// <summary>
		/// Each removal returns the type id and expiry of the item it took, so Undo can restore
		/// those exact items.
		/// </summary>
		protected override void PreEdit(UserEditContext user, Input input)
		{
			this.activationState = user.BlackMarket.ActivateItem(this.itemType, this.countToActivate);

			this.removedItems = new List<UserBmiData>();

			for (int i = 0; i < this.countToActivate; i++)
			{
				this.removedItems.Add(user.BlackMarket.RemoveActiveItem(this.itemType.Id));
			}
		}

		/// <summary>
		/// Aligns local holdings with the output's Count, with diff = removed minus output count.
		/// Example: 3 removed and output Count 1 gives diff 2, so two items are re-added; output
		/// Count 4 gives diff -1, so one more is removed. A null output Count makes diff null, and
		/// neither loop runs.
		/// </summary>
		protected override void Edit(UserEditContext user, Input input, Output output)
		{
			if (removedItems.Count != output.Count)
			{
				int? diff = output.Count.HasValue ? (int?) removedItems.Count - output.Count.Value : null;
				if (diff > 0)
				{
					while (diff != null && diff > 0)
					{
						user.BlackMarket.AddItem(input.TypeId);
						diff -= 1;
					}
				}
				else
				{
					while (diff != null && diff < 0)
					{
						user.BlackMarket.RemoveActiveItem(input.TypeId);
						diff += 1;
					}
				}
			}

			// The boost end time is only overwritten when the output supplies one.
			if (itemType.ResourcesBoostData != null)
			{
				BoostTypeId boostType = user.BlackMarket.GetBoostType(this.itemType);
				ResourceMiningBoost boost = user.ConstructionData.GetMiningBoost(boostType);

				if (output.MininBoostActivationResult.Until != null)
				{
					boost.Until = output.MininBoostActivationResult.Until.Value;
				}
			}

			if(itemType.ChestData != null)
				user.Gem.Add(output.ChestActivationResult.Gems);

			user.Workers.Update();
			user.Notifications.ItemActivated(this.itemType, false);
		}

		protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
		{
			user.Notifications.ItemActivated(this.itemType, false);
		}

		/// <summary>
		/// Re-adds the removed items first, even when no applier handled the activation. Returns
		/// true only when the undone activation's reward state reports a level-up.
		/// </summary>
		protected override bool Undo(UserEditContext user, Input input)
		{
			foreach (UserBmiData item in this.removedItems)
			{
				user.BlackMarket.AddItem(item);
			}

			if (this.activationState == null)
			{
				return false;
			}

			user.BlackMarket.UndoActivate(this.activationState);

			return activationState.RewardState != null && activationState.RewardState.LevelUp;
		}
	}
}
