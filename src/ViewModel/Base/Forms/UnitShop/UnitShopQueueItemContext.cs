/*
 * Drives one troop group's training-queue block in the unit shop. Set stores the group and its
 * localized title. Refresh reads the group's first order and full order list, rebinds FirstItem
 * only when the first order changes, fills the counts, progress and remaining queue, then calls
 * RefreshOnNormalized, which updates the time strings and the gold prices for boosting.
 * _firstOrder and _orders are assigned only in Refresh, so RefreshOnNormalized does nothing useful
 * before a Refresh has run. The two click handlers use ForceBoost and the cached prices to either
 * buy a boost directly or open the boost form.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Forms.UnitShop;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
	public class UnitShopQueueItemContext : RefreshableContext, ISettableContext<UnitShopQueueItemContext.State>
	{
		/// <summary>
		/// Input for Set: the troop group this block shows and the localization key for its title.
		/// </summary>
		public class State
		{
			public Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId TroopsGroupId;

			public string NameKey;
		}

		public readonly UnitShopInnerQueueItemContext FirstItem = new UnitShopInnerQueueItemContext();

		public readonly StringProperty Name = new StringProperty();

		public readonly StringProperty FirstUnitTypeName = new StringProperty();

		public readonly StringProperty TotalTrainingTime = new StringProperty();

		public readonly StringProperty BoostCost = new StringProperty();

		public readonly StringProperty BoostAllCost = new StringProperty();

		public readonly StringProperty FirstUnitsCount = new StringProperty();

		public readonly StringProperty FirstUnitsTrainingTime = new StringProperty();

		public readonly StringProperty NextUnitTimeLeft = new StringProperty();

		/// <summary>
		/// True when the user owns no time-boost items; the boost buttons then go straight to a
		/// gold purchase instead of opening the boost form.
		/// </summary>
		public readonly BoolProperty ForceBoost = new BoolProperty();

		/// <summary>
		/// Progress of the first order as a fraction from 0 to 1, truncated to a whole percent in
		/// Refresh.
		/// </summary>
		public readonly FloatProperty StartValue = new FloatProperty();

		/// <summary>
		/// Seconds left on the first order, or positive infinity when the factory reports no
		/// remaining time.
		/// </summary>
		public readonly FloatProperty LeftTime = new FloatProperty();

		public readonly BoolProperty IsActive = new BoolProperty();

		public readonly BoolProperty ProgressIsEmpty = new BoolProperty();

		public readonly Collection<UnitShopInnerQueueItemContext> Queue = new Collection<UnitShopInnerQueueItemContext>();

		/// <summary>
		/// Cached by Refresh and read by RefreshOnNormalized, which keeps the per-order time calls
		/// off the list lookup.
		/// </summary>
		private Assets.Model.Gameplay.Troops.TroopsOrder _firstOrder;

		private Assets.Model.Gameplay.Troops.TroopsOrder[] _orders;

		/// <summary>
		/// Prices cached by RefreshOnNormalized so the click handlers can pass them to purchase
		/// validation without a user context.
		/// </summary>
		private Resources _boostAllCost;

		private Resources _boostCost;

		public Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId TroopsGroupId
		{
			get;
			private set;
		}

		public void Set(State state)
		{
			TroopsGroupId = state.TroopsGroupId;
			Name.SetLocalizedValue(state.NameKey);
		}

		protected override void Subscribe(Assets.Model.Gameplay.UserReadContext user)
		{
			Subscriber.Enable(user.Troops.Factory.OnTroopsOrderChanged);
			Subscriber.Enable(user.Troops.OnTroopsChanged);
			Subscriber.EnableOnNormalized(user);
			// ForceBoost is evaluated only here, not in either refresh method.
			ForceBoost.Set(!Assets.Model.Common.Misc.BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems));
		}

		protected override void RefreshOnNormalized(Assets.Model.Gameplay.UserReadContext user)
		{
			// With no first order the method returns at once, so the time and price properties
			// keep whatever they showed before.
			IsActive.Set(_firstOrder != null);
			if (_firstOrder == null)
			{
				return;
			}
			System.TimeSpan? orderTotalTimeLeft = user.Troops.Factory.GetOrderTotalTimeLeft(_firstOrder);
			// Progress counts as empty when the time left is unknown or at most one second; the
			// training-time strings are then left untouched and the next-unit text is cleared.
			bool progressIsEmpty = !orderTotalTimeLeft.HasValue || orderTotalTimeLeft.Value.TotalSeconds <= 1.0;
			ProgressIsEmpty.Set(progressIsEmpty);
			string nextUnitTimeLeft = string.Empty;
			if (!progressIsEmpty)
			{
				FirstUnitsTrainingTime.Set(FormatHelper.GetDateTimeString(orderTotalTimeLeft.Value, DateFormatModes.Full, true));
				System.TimeSpan? leftTime = _firstOrder.ConstructionInfo.LeftTime;
				// The condition reduces to PendingCount != 1: with 5 total and 3 pending, 2 != 4
				// and the next-unit line is shown; with 1 pending, 4 == 4 and it stays empty.
				if (leftTime.HasValue && _firstOrder.TotalCount - _firstOrder.PendingCount != _firstOrder.TotalCount - 1L)
				{
					nextUnitTimeLeft = Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-unitShop-queueTab-nextTroopTimeLeft", FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.Short, true));
				}
				// Sums the time left on every order of the group, treating an unknown time as
				// zero, and formats the total.
				TotalTrainingTime.Set(FormatHelper.GetDateTimeString(System.TimeSpan.FromTicks(_orders.Sum(o => (user.Troops.Factory.GetOrderTotalTimeLeft(o) ?? System.TimeSpan.Zero).Ticks)), DateFormatModes.ThreeValues, true));
			}
			NextUnitTimeLeft.Set(nextUnitTimeLeft);
			// The queue price uses a fresh order list rather than _orders; the gold part of each
			// price is truncated to an int for display.
			_boostAllCost = user.Shop.GetInstantTroopsQueuePrice(user.Troops.Factory.GetOrders(TroopsGroupId));
			_boostCost = user.Shop.GetInstantTroopsOrderPrice(FirstItem.OrderRef.Get(user));
			BoostAllCost.Set((int)_boostAllCost.GoldMoney);
			BoostCost.Set((int)_boostCost.GoldMoney);
		}

		protected override void Refresh(Assets.Model.Gameplay.UserReadContext user)
		{
			_firstOrder = user.Troops.Factory.GetFirstOrder(TroopsGroupId);
			_orders = user.Troops.Factory.GetOrders(TroopsGroupId);
			IsActive.Set(_firstOrder != null);
			if (_firstOrder != null)
			{
				// FirstItem is rebuilt only when it is unset, holds no order, or points to an
				// order with a different id than the current first order.
				if (FirstItem.Type == null || FirstItem.OrderRef.IsNull || FirstItem.OrderRef.Get(user).Id != _firstOrder.Id)
				{
					SceneObjectType objectType = StaticData.GetObjectType(_firstOrder.TypeId);
					FirstUnitTypeName.Set(objectType.Name);
					UserRef<Assets.Model.Gameplay.Troops.TroopsOrder> orderRef = new UserRef<Assets.Model.Gameplay.Troops.TroopsOrder>(user, _firstOrder);
					FirstItem.Set(user, objectType, orderRef);
				}
				// Shows finished over total; for example 10 total with 7 pending gives "(3/10)".
				FirstUnitsCount.Set(string.Format("({0}/{1})", _firstOrder.TotalCount - _firstOrder.PendingCount, _firstOrder.TotalCount));
				// Progress is scaled to a whole percent and back, so 0.257 becomes 25 and then
				// 0.25.
				int? orderTotalProgress = (int)(user.Troops.Factory.GetOrderTotalProgress(_firstOrder) * 100);
				System.TimeSpan? orderTotalTimeLeft = user.Troops.Factory.GetOrderTotalTimeLeft(_firstOrder);
				StartValue.Set((!orderTotalProgress.HasValue) ? 0f : ((float)orderTotalProgress.Value / 100f));
				LeftTime.Set((!orderTotalTimeLeft.HasValue) ? float.PositiveInfinity : ((float)orderTotalTimeLeft.Value.TotalSeconds));
				// Every order after the first becomes its own inner item in Queue.
				Queue.Set(GetOrdersContextsWithoutFirst(user, _orders));
				// Updates times and prices in the same pass so they match the first order just
				// read.
				RefreshOnNormalized(user);
			}
		}

		public void OnBoostClick()
		{
			// Ignores the click while the app model is inactive.
			if (!Assets.Model.AppModel.IsActive)
			{
				return;
			}
			// Uses the single-order price cached by the last RefreshOnNormalized and runs the buy
			// command only when validation confirms.
			if (ForceBoost)
			{
				MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
				{
					Price = _boostCost,
					OnOkCallback = new BuyTroopsOrderBoostCmd(FirstItem.OrderRef, (int?)null).Execute
				});
			}
			else
			{
				int typeId = default(int);
				// The order's type id is read inside a short-lived read context that is disposed
				// before the form opens.
				using (Assets.Model.Gameplay.UserReadContext userReadContext = Assets.Model.AppModel.ReadUser())
				{
					typeId = FirstItem.OrderRef.Get(userReadContext).TypeId;
				}
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(FirstItem.OrderRef, typeId));
			}
		}

		public void OnBoostAllClick()
		{
			// Mirrors OnBoostClick but for the whole group: the form gets the group id, and the
			// direct purchase uses the cached queue price.
			if (!ForceBoost)
			{
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(TroopsGroupId));
			}
			else
			{
				MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
				{
					Price = _boostAllCost,
					OnOkCallback = new BuyTroopsQueueBoostCmd(TroopsGroupId, (int?)null).Execute
				});
			}
		}

		/// <summary>
		/// Lazily yields an inner item for each order from index 1 onward; with fewer than two
		/// orders it yields nothing.
		/// </summary>
		private static IEnumerable<UnitShopInnerQueueItemContext> GetOrdersContextsWithoutFirst(Assets.Model.Gameplay.UserReadContext user, IList<Assets.Model.Gameplay.Troops.TroopsOrder> orders)
		{
			int index = 1;
			while (index < orders.Count)
			{
				yield return new UnitShopInnerQueueItemContext().Set(user, StaticData.GetObjectType(orders[index].TypeId), new UserRef<Assets.Model.Gameplay.Troops.TroopsOrder>(user, orders[index]));
				index++;
			}
		}
	}
}
