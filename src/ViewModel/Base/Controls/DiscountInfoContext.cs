/*
 * Shows one discount with its title, percentage and a countdown to its expiration. Set stores the
 * discount and an expiry callback, then marks the context for a refresh and a new subscription.
 * Refresh builds the localized percentage and title, and RefreshOnNormalized updates the remaining
 * time on each normalization tick. When the time runs out, it stops listening to ticks and invokes
 * the callback.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;


namespace Assets.ViewModel.Base.Controls
{
	public class DiscountInfoContext : RefreshableContext, ISettableContext<DiscountInfoContext.State>
	{
		public class State
		{
			public Discount Discount;
			public bool ShowTime;
			public Action OnDiscountExpire;

			/// <summary>
			/// The countdown is shown by default.
			/// </summary>
			public State(Discount discount, Action onExpire)
				: this(discount, onExpire, true)
			{
			}

			public State(Discount discount, Action onExpire, bool showTime)
			{
				Discount = discount;
				ShowTime = showTime;
				OnDiscountExpire = onExpire;
			}
		}

		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty DiscountValue = new StringProperty();
		public readonly StringProperty Time = new StringProperty();

		public readonly BoolProperty ShowTime = new BoolProperty();

		private Discount _discount;
		private Action _onDiscountExpire;

		public void Set(State state)
		{
			_discount = state.Discount;
			ShowTime.Set(state.ShowTime);
			_onDiscountExpire = state.OnDiscountExpire;

			MarkAsDirtyAndResubscribe();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (_discount == null)
				return;

			// Remaining time is measured against user.Normalization.Time, not the device clock.
			TimeSpan time = _discount.ExpirationTime - user.Normalization.Time;

			// Zero remaining seconds still counts as running; only a negative span ends the
			// countdown.
			if (time.TotalSeconds >= 0)
			{
				Time.Set(FormatHelper.GetDateTimeString(time, DateFormatModes.Full));
			}
			else
			{
				// Ticks are disabled first because the expired span stays negative, so every later
				// tick would call the callback again.
				Subscriber.DisableOnNormalized();
				if (_onDiscountExpire != null)
					_onDiscountExpire();
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_discount == null)
				return;

			DiscountValue.SetLocalizedValue("forms-global-variableWithPercentage", _discount.Value);
			// DiscountValue is set first because the title embeds its formatted text.
			Title.SetLocalizedValue("controls-discountInfoContext-discountFormat", _discount.Event.GlobalEventStaticDiscountData.ActiveEventText, DiscountValue.Value);
		}
	}
}
