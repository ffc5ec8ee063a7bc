/*
 * Shows one trigger promotion and keeps its remaining time current. Set stores the promotion and
 * fills the name, description and pack type. Subscribe turns on normalized refreshes, and both
 * refresh paths call UpdateTime. UpdateTime either formats the time left or, once the promotion is
 * inactive, drops it and raises Deactivated. BuyOffer maps the promotion's pack to a store product
 * through the price pack id and starts the store purchase.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    /// <summary>
    /// One special offer (a trigger promotion): its pack's name, description and time left. It
    /// raises Deactivated once the promotion stops being active (checked as time passes), and buys the pack through the
    /// store product whose price pack matches.
    /// </summary>
    public class OfferInfoContext : RefreshableContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly IntProperty PackType = new IntProperty();
        public readonly StringProperty Time = new StringProperty();

        public event Action Deactivated;

        /// <summary>
        /// Null before Set, after Set(null) or after deactivation; IsActive, TimeLeft and BuyOffer
        /// all treat null as inactive.
        /// </summary>
        protected UserTriggerPromotion Promotion { get; private set; }

        public bool IsActive
        {
            get { return Promotion != null && Promotion.IsActive; }
        }

        public TimeSpan TimeLeft
        {
            // Can be negative once ValidTillOnClient has passed. Example: a promotion valid till
            // five minutes from the current server time gives five minutes.
            get { return Promotion == null ? TimeSpan.Zero : Promotion.ValidTillOnClient - AppModel.ServerTime.UtcNow; }
        }

        public virtual void Set(UserReadContext user, UserTriggerPromotion promotion)
        {
            Promotion = promotion;
            // A null promotion leaves the previously set texts in place.
            if (promotion == null)
                return;

            Name.Set(TriggerHelper.GetTriggerPackName(promotion.TriggerPackId));
            Description.Set(TriggerHelper.GetTriggerPackDescription(promotion.TriggerPackId));
            PackType.Set(TriggerHelper.GetTriggerPackType(promotion.TriggerPackId));
            UpdateTime();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void Refresh(UserReadContext user)
        {
            UpdateTime();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            UpdateTime();
        }

        /// <summary>
        /// Runs as time passes; once the promotion is over, Deactivated is raised once.
        /// </summary>
        private void UpdateTime()
        {
            if (Promotion == null)
                return;

            if (!IsActive)
            {
                var promotion = Promotion;
                // Promotion is cleared before raising the event, so later calls return early and
                // Deactivated fires only once for each promotion.
                Promotion = null;
                Time.Set(string.Empty);
                if (promotion != null && Deactivated != null)
                    Deactivated();
                return;
            }

            Time.Set(FormatHelper.GetDateTimeString(TimeLeft, DateFormatModes.Full));
        }

        public void BuyOffer()
        {
            if (!IsActive)
                return;

            var pack = AppModel.Triggers.GetPackById(Promotion.TriggerPackId);
            // Takes the first store product with the pack's price pack id. With no pack or no
            // match, nothing is bought and nothing is shown.
            var product = pack == null ? null : AppModel.Payments.Products.FirstOrDefault(p => p.PricePackId == pack.PricePackId);
            if (product == null)
                return;

            // The platform purchase check comes after the product lookup. A refusal shows a
            // message box and does not open the store.
            if (!AppModel.Payments.CanMakePurchases())
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"), DialogResult.Ok);
                return;
            }

            AppModel.Payments.PurchaseItem(product);
        }
    }
}
