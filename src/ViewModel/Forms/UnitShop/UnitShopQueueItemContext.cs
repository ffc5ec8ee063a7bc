/*
 * Shows one troop group's production queue: its first order in detail, the later orders as a list,
 * timing text, and the gold prices to finish the first order or the whole queue at once. Set must
 * give the group before refreshing, since every factory query uses it. Refresh reloads the orders,
 * rebuilds the first item only when the first order changed, fills counts, progress and the list,
 * then runs RefreshOnNormalized. That method also runs alone on normalized updates to redo time
 * strings and boost costs, which the boost handlers reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.UnitShop
{
	public class UnitShopQueueItemContext : RefreshableContext
	{
		private TroopsGroupId _troopsGroupId;

		private TroopsOrder _firstOrder;

		private TroopsOrder[] _orders;

		/// <summary>
		/// Cached by RefreshOnNormalized and reused by the click handlers for the bank check and
		/// the purchase popup.
		/// </summary>
		private Resources _boostAllCost;

		private Resources _boostCost;

		public readonly UnitShopInnerQueueItemContext FirstItem = new UnitShopInnerQueueItemContext();

		public readonly StringProperty Name = new StringProperty();

		public readonly StringProperty FirstUnitTypeName = new StringProperty();

		public readonly StringProperty TotalTrainingTime = new StringProperty();

		public readonly StringProperty BoostCost = new StringProperty();

		public readonly StringProperty BoostAllCost = new StringProperty();

		public readonly StringProperty FirstUnitsCount = new StringProperty();

		public readonly StringProperty FirstUnitsTrainingTime = new StringProperty();

		public readonly StringProperty NextUnitTimeLeft = new StringProperty();

		public readonly Collection<UnitShopInnerQueueItemContext> Queue = new Collection<UnitShopInnerQueueItemContext>();

		public readonly BoolProperty ForceBoost = new BoolProperty();

		public readonly FloatProperty StartValue = new FloatProperty();

		public readonly FloatProperty LeftTime = new FloatProperty();

		public readonly BoolProperty IsActive = new BoolProperty();

		public readonly BoolProperty ProgressIsEmpty = new BoolProperty();

		public UnitShopQueueItemContext()
		{
		}

		public void Set(TroopsGroupId troopsGroupId)
		{
			_troopsGroupId = troopsGroupId;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable<TroopsOrder>(user.Troops.Factory.OnTroopsOrderChanged);
			Subscriber.Enable<Assets.Model.Gameplay.Troops.Troops>(user.Troops.OnTroopsChanged);
			Subscriber.EnableOnNormalized(user);
			// True when no time boost items have been bought. It is read at subscribe time and
			// decides whether the boost buttons go straight to a paid confirmation or to the boost
			// form.
			ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems));
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			IsActive.Set(null != _firstOrder);
			if (null == _firstOrder)
			{
				return;
			}
			var firstUnitsTrainingTimeLeft = user.Troops.Factory.GetOrderTotalTimeLeft(_firstOrder);
			// A time of one second or less, or an unknown time, counts as empty progress. In that
			// case only the next-unit line is cleared, and the other time strings keep their last
			// values.
			if (firstUnitsTrainingTimeLeft.HasValue && (firstUnitsTrainingTimeLeft.Value.TotalSeconds > 1.0))
			{
				ProgressIsEmpty.Set(false);
				FirstUnitsTrainingTime.Set(DateFormatHelper.GetDateTimeString(firstUnitsTrainingTimeLeft.Value, DateFormatModes.Full, true));
				TimeSpan? constructionLeftTime = _firstOrder.ConstructionInfo.LeftTime;
				// The condition holds when the pending count is not exactly one. For example,
				// total 5 with 1 pending gives 4 against 4, so the next-unit line is cleared.
				if ((constructionLeftTime != null) && (_firstOrder.TotalCount - _firstOrder.PendingCount) != _firstOrder.TotalCount - 1)
				{
					NextUnitTimeLeft.Set(Localizer.Instance.Localize("forms-unitShop-queueTab-nextTroopTimeLeft",
						DateFormatHelper.GetDateTimeString(constructionLeftTime.Value, DateFormatModes.Short, true)));
				}
				else
				{
					NextUnitTimeLeft.Set(string.Empty);
				}
				TimeSpan total = new TimeSpan();
				// Orders with no known time left add nothing to the total.
				foreach (TroopsOrder order in _orders)
				{
					var orderTotalTimeLeft = user.Troops.Factory.GetOrderTotalTimeLeft(order);
					if(orderTotalTimeLeft != null)
						total += orderTotalTimeLeft.Value;
				}
				TotalTrainingTime.Set(DateFormatHelper.GetDateTimeString(total, DateFormatModes.Full, true));
			}
			else
			{
				NextUnitTimeLeft.Set(string.Empty);
				ProgressIsEmpty.Set(true);
			}
			
			// The whole-queue price comes from a fresh order list, while the single-order price
			// uses the order held by FirstItem.
			TroopsOrder[] orders = user.Troops.Factory.GetOrders(_troopsGroupId);

			_boostAllCost = user.Shop.GetInstantTroopsQueuePrice(orders);
			_boostCost = user.Shop.GetInstantTroopsOrderPrice(FirstItem.Order);

			BoostAllCost.Set((int) _boostAllCost.GoldMoney);
			BoostCost.Set((int) _boostCost.GoldMoney);
		}

		protected override void Refresh(UserReadContext user)
		{
			_firstOrder = user.Troops.Factory.GetFirstOrder(_troopsGroupId);
			_orders = user.Troops.Factory.GetOrders(_troopsGroupId);
			IsActive.Set(null != _firstOrder);
			if (null == _firstOrder)
			{
				return;
			}
			// The first item is rebuilt only when it has no type or order yet, or when the first
			// order's id changed, so an unchanged order keeps the existing item.
			if (FirstItem.Type == null || (FirstItem.Order == null || (FirstItem.Order.Id != _firstOrder.Id)))
			{
				SceneObjectType sceneObjectType = StaticData.GetObjectType(_firstOrder.TypeId);
				FirstUnitTypeName.Set(sceneObjectType.Name);
				FirstItem.Set(sceneObjectType, _firstOrder);
			}
			// Shows finished over total; for example, total 10 with 4 pending gives (6/10).
			FirstUnitsCount.Set(string.Format("({0}/{1})", (_firstOrder.TotalCount - _firstOrder.PendingCount), _firstOrder.TotalCount));
			var totalProgress = user.Troops.Factory.GetOrderTotalProgress(_firstOrder);
			var timeLeft = user.Troops.Factory.GetOrderTotalTimeLeft(_firstOrder);
			// Progress is divided by 100, so 40 becomes 0.4. An unknown progress gives 0, and an
			// unknown time gives infinity.
			StartValue.Set(totalProgress.HasValue ? totalProgress.Value/100f : 0f);
			LeftTime.Set(timeLeft.HasValue ? (float) timeLeft.Value.TotalSeconds : float.PositiveInfinity);
			Queue.Set(GetOrdersContextsWithoutFirst(_orders));
			RefreshOnNormalized(user);
		}

		public void OnBoostClick()
		{
			if (!AppModel.IsActive)
			{
				return;
			}
			if (ForceBoost.Value)
			{
				var succes = MiniBankHelper.CheckAndOpen(_boostCost);
				if (!succes)
				{
					return;
				}
				AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
					new PurchaseConfirmationContext.State
					{
						Resources = _boostCost,
						OnOkClick = () => new BuyBoostCmd(BoostTypeId.InstantTroopsOrder, FirstItem.Order.Id).Execute()
					});
			}
			else
			{
				UserRef<TroopsOrder> orderRef;
				// The reference is built inside a read scope on the user that is disposed right
				// after, and the form then receives the reference and the unit type id.
				using (var user = AppModel.ReadUser())
				{ 
					orderRef = new UserRef<TroopsOrder>(user, FirstItem.Order);
				}
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(orderRef, (long)FirstItem.Order.TypeId));
			}
		}

		public void OnBoostAllClick()
		{
			if (ForceBoost.Value)
			{
				var succes = MiniBankHelper.CheckAndOpen(_boostAllCost);
				if (!succes)
				{
					return;
				}
				AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
					new PurchaseConfirmationContext.State
					{
						Resources = _boostAllCost,
						OnOkClick = () => new BuyBoostCmd(BoostTypeId.InstantTroopsQueue, (long)_troopsGroupId).Execute()
					});
			}
			else
			{
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_troopsGroupId));
			}
		}

		private static IEnumerable<UnitShopInnerQueueItemContext> GetOrdersContextsWithoutFirst(IList<TroopsOrder> orders)
		{
			var queueContextes = new List<UnitShopInnerQueueItemContext>();
			// Starts at index 1 because FirstItem shows the first order. Zero or one order gives
			// an empty list, and new item contexts are created on every call.
			for (int i = 1; i < orders.Count; ++i)
			{
				var context = new UnitShopInnerQueueItemContext();
				context.Set(StaticData.GetObjectType(orders[i].TypeId), orders[i]);
				queueContextes.Add(context);
			}
			return queueContextes;
		}
	}
}
