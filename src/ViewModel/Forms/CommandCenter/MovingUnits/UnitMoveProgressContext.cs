/*
 * Drives the progress bar and buttons for one moving unit. Set stores the unit; Subscribe then
 * wraps it in a UserRef and turns on normalized updates, and both refresh methods read the unit
 * back through that reference. RefreshOnNormalized updates the text and buttons on each call. Once
 * the remaining time is null or zero, it updates the progress one last time and stops listening.
 * Cancel asks for confirmation before sending UnitCancelCmd. Boost either buys an instant return
 * after a funds check and a popup, or opens the boost form.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using UnitHelper = Assets.ViewModel.Base.Common.Misc.UnitHelper;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Boost;

namespace Assets.ViewModel.Forms.CommandCenter.MovingUnits
{
	public class UnitMoveProgressContext : RefreshableContext
	{
		public readonly Property<bool> CancelVisibility = new Property<bool>();
		public readonly Property<bool> BoostVisibility = new Property<bool>();
		public readonly Property<bool> ForegroundVisibility = new Property<bool>();
		public readonly FloatProperty ProgressValue = new FloatProperty();
		public readonly StringProperty DurationText = new StringProperty();

		public readonly StringProperty BoostPrice = new StringProperty();
		public readonly StringProperty BoostCost = new StringProperty();
		public readonly BoolProperty ForceBoost = new BoolProperty();

		public readonly BoolProperty ProgressIsEmpty = new BoolProperty();
		public readonly FloatProperty LeftSeconds = new FloatProperty();

		private UserRef<Unit> _unitRef;
		private Unit _unit;
		private Resources _boostCost;

		public UnitMoveProgressContext()
		{
		}

		/// <summary>
		/// Must run before Subscribe, which builds the reference from the stored unit.
		/// </summary>
		public void Set(Unit unit)
		{
			_unit = unit;
			ForegroundVisibility.Set(true);

			ProgressIsEmpty.Set(false);
		}

		protected override void Subscribe(UserReadContext user)
		{
			_unitRef = new UserRef<Unit>(user, _unit);
			Subscriber.EnableOnNormalized(user);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_unitRef.IsNull)
				return;

			var unit = _unitRef.Get(user);

			UpdateState(unit);
			SimpleUpdate(unit);
			SetButtonsVisibility(user, unit);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (_unitRef.IsNull)
				return;

			var unit = _unitRef.Get(user);

			// Pending states skip the update but keep the subscription.
			if (unit.StatePendingArrival != null || unit.StatePendingDepartureBack != null)
				return;
			if (unit.LeftTime == null || unit.LeftTime == TimeSpan.Zero)
			{
				UpdateState(unit);
				SimpleUpdate(unit);

				Subscriber.DisableOnNormalized();
			}
			else
			{
				SimpleUpdate(unit);
				SetButtonsVisibility(user, unit);
			}
		}

		private void SimpleUpdate(Unit unit)
		{
			var m = unit.StateMovingBack != null || unit.StateMovingForward != null;

			// The countdown text is shown only while the unit moves and has time left; otherwise
			// the localized pending-state title is shown.
			if (unit.LeftTime != null && unit.LeftTime != TimeSpan.Zero && m)
				DurationText.Set(DateFormatHelper.GetDateTimeString(unit.LeftTime.Value,
						DateFormatModes.Full, true, false));
			else
				DurationText.Set(Localizer.Instance
						.Localize(UnitHelper.GetMovingUnitPendingStateTitle(unit)));

			// Anything within one second either side of zero counts as empty, so 0.8 s or -0.5 s
			// left both give true.
			ProgressIsEmpty.Set(unit.LeftTime != null && Math.Abs(unit.LeftTime.Value.TotalSeconds) <= 1);

			ForegroundVisibility.Set(m);
		}

		private void SetButtonsVisibility(UserReadContext user, Unit unit)
		{
			if (unit.StateMovingBack != null && unit.TargetUserId != 0)
			{
				// _boostCost, which OnBoostClick uses, is refreshed only for units returning from
				// a nonzero target; in every other case the earlier cost remains.
				_boostCost = user.Shop.GetInstantUnitReturnPrice(unit);
				BoostPrice.Set(_boostCost.GoldMoney);
			}
			// When no time boost items have been bought, boosting spends gold directly.
			ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems));

			CancelVisibility.Set((unit.StateMovingForward != null) &&
			unit.IsCancelable && unit.OwnerUserId == AppModel.UserId);

			BoostVisibility.Set(unit.StateMovingBack != null && unit.TargetUserId != 0);
		}

		private void UpdateState(Unit unit)
		{
			// Progress is a percentage, so 50 becomes 0.5.
			if (unit.Progress != null)
				ProgressValue.Set(unit.Progress.Value / 100f);
	
			var t = unit.LeftTime;
			var state = UnitHelper.GetUnitState(unit);
			var m = state != UnitHelper.UnitState.UnitStatePendingArrival && state != UnitHelper.UnitState.UnitStatePendingDepartureBack;

			if (t != null && m)
				LeftSeconds.Set((float)t.Value.TotalSeconds);
		}

		public void OnCancelClick()
		{
			var resId = "controls-actionPanel-tracking-cancelAlert";

			using (var user = AppModel.ReadUser())
			{
				var unit = _unitRef.Get(user);
				resId = unit.TradingPayload != null ? "controls-actionPanel-tracking-cancelTradingUnit" : resId; 
			}

			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(resId),
				DialogResult.Yes | DialogResult.No, false, result =>
				{
					if (result != DialogResult.Yes)
						return;

					new UnitCancelCmd(_unitRef)
						.Execute();
				});
		}

		public void OnBoostClick()
		{
			// The gold path: MiniBankHelper checks the funds first, and the command runs only when
			// the purchase popup is confirmed.
			if (ForceBoost.Value)
			{
				var isEnoughMoney = MiniBankHelper.CheckAndOpen(_boostCost);
				if (!isEnoughMoney)
					return;

				AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State
				{
					Resources = _boostCost,
					OnOkClick = () =>
					{
						new UnitReturnInstantlyCmd(_unitRef)
							.Execute();
					}
				});

				return;
			}

			AppViewModel.Forms.Open(FormType.BoostForm,
				new BoostContext.State(_unitRef)
			);
		}
	}
}
