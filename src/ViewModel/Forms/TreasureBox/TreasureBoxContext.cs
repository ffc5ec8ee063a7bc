/*
 * Drives the treasure box form, which shows either a ball-picking game for a treasure event or a
 * gift discount offer. Initialize creates three balls whose clicks all go to OnBallChooseHandler.
 * Refresh closes the form when neither event exists and otherwise fills the discount offer, and
 * RefreshOnNormalized updates the offer's remaining time. While a discount is shown, ball clicks
 * are ignored.
 */
using System;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Bank;
using Assets.Model.Gameplay.Quests;

namespace Assets.ViewModel.Forms.TreasureBox
{
	public class TreasureBoxContext : FormContext<TreasureBoxContext>
	{
		public readonly Common.Contextes.Core.Collection<MagicBallContext> MagicBalls = new Common.Contextes.Core.Collection<MagicBallContext>();

		public readonly StringProperty DiscountPercent = new StringProperty();
		public readonly BoolProperty DiscountShow = new BoolProperty();
		public readonly BoolProperty JustPlayedTheGame = new BoolProperty();
		public readonly BankItem SpecialOffer = new BankItem();
		public readonly StringProperty SpecialOfferTime = new StringProperty();
		public readonly StringProperty DiscountAttempts = new StringProperty();
		public readonly BoolProperty DiscountAttemptsShow = new BoolProperty();

		private double _discountValue;

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-wheelOfFortune-headerTitle");
			const byte ballCount = 3;
			for (int i = 0; i < ballCount; i++)
			{
                // Ball ids run from 1 to 3, and the id is what OpenTreasureBoxCmd receives when
                // that ball is picked.
                MagicBalls.Add(new MagicBallContext.Paparms() { BallID = i + 1, CallbackHanlerl = OnBallChooseHandler});
			}
		}

		protected override void OnEnabled()
		{
			// Reopening the form clears the played flag left by an earlier successful game.
			JustPlayedTheGame.Set(false);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized(user);
			Subscriber.Enable(user.Quests.StatesChanged);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (user.GlobalEvents.GiftDiscount == null)
			{
				return;
			}

			var time = GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user);
			// When there is no time, or the time is at or below zero seconds, the label shows an
			// empty string.
			var value = time != null && time.Value.TotalSeconds > 0 ? DateFormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues) : string.Empty;
			SpecialOfferTime.Set(value);
		}

		/// <summary>
		/// The form has something to show only with a treasure event or a gift discount.
		/// </summary>
		public static bool IsTreasureExists(UserReadContext user)
		{
			return user.GlobalEvents.Treasure != null || user.GlobalEvents.GiftDiscount != null;
		}

		protected override void Refresh(UserReadContext user)
		{
			if ((user.GlobalEvents.Treasure == null) && (user.GlobalEvents.GiftDiscount == null))
			{
				// The form closes itself once both events are gone.
				OnCloseClick();
				return;
			}

			if (user.GlobalEvents.GiftDiscount != null)
			{
				InitTreasureBoxDiscount(user);
			}
			else
			{
				DiscountShow.Set(false);
			}
		}

		private void InitTreasureBoxDiscount(UserReadContext user)
		{
			var questRef = new UserRef<QuestState>(user, user.GlobalEvents.GiftDiscount);
			var giftDiscount = questRef.Get(user);
			if (giftDiscount == null)
			{
				return;
			}

			var depositDeal = AppModel.Payments.GetDiscountPackByOs(giftDiscount.DiscountItems);
			var discountsLeft = 0;
			if (user.Quests.DiscountData != null && user.Quests.DiscountData.DiscountsLeftByPrototypeId != null)
			{
				// A prototype missing from the dictionary leaves discountsLeft at 0.
				user.Quests.DiscountData.DiscountsLeftByPrototypeId.TryGetValue(giftDiscount.PrototypeId, out discountsLeft);
			}
			SpecialOffer.Set(depositDeal, discountsLeft);

			// The percent saved is rounded to an integer and then to the nearest multiple of five:
			// 28 gives 5.6 fives, which rounds to 6, so the label shows 30%, while 27 gives 25%.
			var discountValueDouble = Math.Round((depositDeal.AmountOld - depositDeal.AmountNew)/depositDeal.AmountOld*100);
			_discountValue = Math.Round(discountValueDouble/5)*5;

			DiscountPercent.Set(_discountValue + "%");
			// The attempts label appears only when two or more discounts are left.
			DiscountAttemptsShow.Set(discountsLeft > 1);
			if (discountsLeft > 1)
			{
				DiscountAttempts.Set(Localization.Format("form-wheelOfFortune-discountAttempts", discountsLeft));
			}
			DiscountShow.Set(true);
		}

		private void OnBallChooseHandler(int ballId)
		{
			if (DiscountShow.Value)
			{
				return;
			}

			QuestState treasure;
			using (var user = AppModel.ReadUser())
			{
				// The treasure quest is resolved inside the read scope, and the command runs only
				// after that scope is released.
				var questRef = new UserRef<QuestState>(user, user.GlobalEvents.Treasure);
				treasure = questRef.Get(user);
			}

			if (treasure == null)
			{
				return;
			}
			// JustPlayedTheGame turns true only when the command succeeds.
			new OpenTreasureBoxCmd(ballId, treasure.PrototypeId).IfOk(cmd => JustPlayedTheGame.Set(true)).Execute();
		}
	}
}
