/*
 * Summarises troop training across the four troop groups for the action panel, and holds one item
 * context for each group. Refresh collects the first order of every group whose ordering is
 * enabled. It passes them to GetOrderWithMinimalTotalTimeLeft and keeps the result in
 * _nearestOrder. It also sets a badge of groups with an order over enabled groups.
 * RefreshOnNormalized then turns the timing of that cached order into the panel's progress, time
 * and in-progress values. Subscribe triggers refreshes on the normalized tick and on troop order
 * changes.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
	public class ActionPanelTrainingContext : RefreshableContext
	{
		public readonly StringProperty TrainingBadge = new StringProperty();
		public readonly FloatProperty TrainingProgress = new FloatProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly BoolProperty InProgress = new BoolProperty();

		public readonly ActionPanelTrainingItemContext Infantry = new ActionPanelTrainingItemContext(TroopsGroupId.Infantry);
		public readonly ActionPanelTrainingItemContext Armoured = new ActionPanelTrainingItemContext(TroopsGroupId.Armoured);
		public readonly ActionPanelTrainingItemContext Artillery = new ActionPanelTrainingItemContext(TroopsGroupId.Artillery);
		public readonly ActionPanelTrainingItemContext Aerospace = new ActionPanelTrainingItemContext(TroopsGroupId.Aerospace);

		/// <summary>
		/// Rebuilt on every Refresh and only read by RefreshOnNormalized, so the timing values
		/// follow the order chosen at the last Refresh.
		/// </summary>
		private TroopsOrder _nearestOrder;

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized();
			Subscriber.Enable<TroopsOrder>(user.Troops.Factory.OnTroopsOrderChanged);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			var time = user.Troops.Factory.GetOrderTotalTimeLeft(_nearestOrder);
			var progress = user.Troops.Factory.GetOrderTotalProgress(_nearestOrder);
			// A null progress resets the panel to zero progress, an empty time and not in
			// progress.
			if (progress != null)
			{
				// Progress arrives on a 0..100 scale and is stored as 0..1, so 50 becomes 0.5.
				TrainingProgress.Set(progress.Value / 100f);
				// Time is shown only while more than one second remains. With 0.8 seconds left the
				// label is cleared rather than formatted.
				Time.Set(time != null && time.Value.TotalSeconds > 1 ? FormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues) : string.Empty);
				InProgress.Set(true);
			}
			else
			{
				TrainingProgress.Set(0);
				Time.Set(string.Empty);
				InProgress.Set(false);
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			// set nearest order
			var orders = 0;
			// Fixed slots: 0 Infantry, 1 Armoured, 2 Artillery, 3 Aerospace. A group that is not
			// enabled keeps a null slot.
			var ordersArr = new TroopsOrder[4];
			if (user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Infantry)) { orders++; ordersArr[0] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Infantry); }
			if (user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Armoured)) { orders++; ordersArr[1] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Armoured); }
			if (user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Artillery)) { orders++; ordersArr[2] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Artillery); }
			if (user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Aerospace)) { orders++; ordersArr[3] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Aerospace); }

			_nearestOrder = user.Troops.Factory.GetOrderWithMinimalTotalTimeLeft(ordersArr);

			// An enabled group whose GetFirstOrder is null adds to orders but not here. Example:
			// Infantry and Armoured enabled, only Infantry has an order, so the badge reads "1/2".
			var groupsInTraining = ordersArr.Count(o => o != null);
			TrainingBadge.Set(string.Format("{0}/{1}", groupsInTraining, orders));
		}
	}
}
