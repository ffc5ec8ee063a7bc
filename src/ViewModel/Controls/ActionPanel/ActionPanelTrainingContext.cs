/*
 * Shows troop training status on the action panel for four troop groups. A badge compares the
 * groups that have an order in training with the groups where ordering is enabled. Progress and
 * remaining time come from whichever current order finishes soonest. Refresh picks that order and
 * stores it in _nearestOrder. RefreshOnNormalized, run on the normalized updates, reads it, so it
 * always shows the order chosen by the latest Refresh.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Controls.ActionPanel.Items;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.ActionPanel {
	public class ActionPanelTrainingContext : RefreshableContext {
		#region Private Fields

		/// <summary>
		/// Holds the order with the least total time left among each group's first order. Refresh
		/// sets it and RefreshOnNormalized reads it.
		/// </summary>
		private TroopsOrder _nearestOrder;

		#endregion
		#region Public Fields

		public readonly StringProperty TrainingBadge = new StringProperty();
		public readonly FloatProperty TrainingProgress = new FloatProperty();
		public readonly StringProperty Time = new StringProperty();

		public readonly ActionPanelTrainingItemContext Infantry = new ActionPanelTrainingItemContext(TroopsGroupId.Infantry);
		public readonly ActionPanelTrainingItemContext Armoured = new ActionPanelTrainingItemContext(TroopsGroupId.Armoured);
		public readonly ActionPanelTrainingItemContext Artillery = new ActionPanelTrainingItemContext(TroopsGroupId.Artillery);
		public readonly ActionPanelTrainingItemContext Aerospace = new ActionPanelTrainingItemContext(TroopsGroupId.Aerospace);

		#endregion
		#region Constructors

		public ActionPanelTrainingContext() {
		}

		#endregion

		#region Overrides of RefreshableContext

		protected override void Subscribe(UserReadContext user) {
			Subscriber.EnableOnNormalized();
			Subscriber.Enable<TroopsOrder>(user.Troops.Factory.OnTroopsOrderChanged);
		}

		protected override void RefreshOnNormalized(UserReadContext user) {
			var time = user.Troops.Factory.GetOrderTotalTimeLeft(_nearestOrder);
			var progress = user.Troops.Factory.GetOrderTotalProgress(_nearestOrder);
			if(progress.HasValue) {
				// Progress comes in on a 0–100 scale and is stored as 0–1, so 40 becomes 0.4. The
				// time text stays empty when one second or less remains.
				TrainingProgress.Set(progress.Value / 100f);
				Time.Set(time != null && time.Value.TotalSeconds > 1 ? DateFormatHelper.GetDateTimeString(time.Value) : string.Empty);
			} else {
				TrainingProgress.Set(0f);
				Time.Set(string.Empty);
			}
		}

		protected override void Refresh(UserReadContext user) {
			int total = 0;
			// Each group has a fixed slot: Infantry, Armoured, Artillery, Aerospace. A group that
			// is not enabled keeps a null slot, so it adds to neither count.
			TroopsOrder[] nearestOrders = new TroopsOrder[4];
			if(user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Infantry)) {
				total++;
				nearestOrders[0] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Infantry);
			}
			if(user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Armoured)) {
				total++;
				nearestOrders[1] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Armoured);

			}
			if(user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Artillery)) {
				total++;
				nearestOrders[2] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Artillery);
			}
			if(user.Troops.Factory.IsOrderEnabled(user, TroopsGroupId.Aerospace)) {
				total++;
				nearestOrders[3] = user.Troops.Factory.GetFirstOrder(TroopsGroupId.Aerospace);
			}

			_nearestOrder = user.Troops.Factory.GetOrderWithMinimalTotalTimeLeft(nearestOrders);

			// Non-null slots are enabled groups that have an order. For example, Infantry and
			// Artillery enabled with only Infantry training gives "1/2".
			int inBuild = nearestOrders.Count(o => { return o != null; });
			TrainingBadge.Set(string.Format("{0}/{1}", inBuild, total));
		}

		/// <summary>
		/// Sets fixed placeholder values: an empty badge, zero progress and a constant time text.
		/// </summary>
		protected override void RefreshFake() {
			TrainingBadge.Set(string.Empty);
			TrainingProgress.Set(0f);
			Time.Set("12м. 33с.");
		}

		#endregion
	}
}
