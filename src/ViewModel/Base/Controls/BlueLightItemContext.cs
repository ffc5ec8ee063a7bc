/*
 * Shows one bluelight event entry in a global-event selector. It reads the state stored for
 * EventId and fills the points-to-next-step text, the chest and bonus ids and the reward caption
 * from it. Subscribe registers for normalization and bluelight change events. The Params passed to
 * Set decide whether the bank button is shown, and OnOpenBank opens the bank form.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.Tournaments;


namespace Assets.ViewModel.Base.Controls
{
	public class BlueLightItemContext : GlobalEventSelectorItemContext
	{
		public readonly BoolProperty ShowBankButton = new BoolProperty();

		public readonly IntProperty ChestType = new IntProperty();

		public readonly IntProperty BonusId = new IntProperty();

		public readonly StringProperty Value = new StringProperty();

		public readonly StringProperty SecondString = new StringProperty();

		public override void Set(UserReadContext user, Params data)
		{
			base.Set(user, data);
			ShowBankButton.Set(data.AdditionalParameter);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized(user);
			Subscriber.Enable<BluelightState>(user.Bluelight.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			BluelightState state = user.Bluelight.GetState(EventId);
			// With no state for this event id, every property keeps its previous value.
			if (state == null)
			{
				return;
			}

			ExpirationTime = state.EndTime;
			Value.Set(Localizer.Instance.Localize("controls-bluelight-coins", user.Bluelight.GetPointsToNextStep(state)));
			// ChestType is the bonus id offset by 12000, so bonus 12003 gives chest type 3.
			ChestType.Set((int) state.BonusId - 12000);
			BonusId.Set((int) state.BonusId);
			SecondString.Set(Localizer.Instance.Localize("controls-bluelight-receive"));
		}

		protected override DateTime? GetExpirationTime(UserReadContext user)
		{
			BluelightState state = user.Bluelight.GetState(EventId);
			// A missing state yields null, so no expiration time is reported.
			return state == null ? null : new DateTime?(state.EndTime);
		}

		protected override long? GetEventId(Params data)
		{
			return data.EventId;
		}

		public void OnOpenBank()
		{
			AppViewModel.Forms.Open(FormType.BankForm);
		}
	}
}
