/*
 * Turns the user's static discounts into bindable flags and percentage strings for the black
 * market, chooses the one discount that belongs to the selected tab as the promo, and counts down
 * its expiry. SetTargetForDiscount stores the tab and marks the context dirty. Refresh then walks
 * every StaticDiscountTypeId value, clears or fills the per-category properties, and keeps the
 * tab's discount in _event. Both Refresh and each normalization tick end in ProcessTimer, which
 * either formats the remaining time into Timer or raises Expired.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Forms.BlackMarket;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketDiscountContext : RefreshableContext
    {
        public readonly BoolProperty HasDiscount = new BoolProperty();
        public readonly BoolProperty HasBoostersDiscount = new BoolProperty();
        public readonly BoolProperty HasResurrectionDiscount = new BoolProperty();
        public readonly BoolProperty HasTroopsDiscount = new BoolProperty();

        public readonly StringProperty BoostersDiscountValue = new StringProperty();
        public readonly StringProperty TroopsDiscountValue = new StringProperty();
        public readonly StringProperty ResurrectionDiscountValue = new StringProperty();

        public readonly StringProperty PromoText = new StringProperty();
        public readonly StringProperty Timer = new StringProperty();

        /// <summary>
        /// Raised by ProcessTimer whenever it finds the promoted discount at or past its expiration
        /// time. Nothing here clears _event after raising it, so later ticks can raise it again
        /// until a Refresh changes the state.
        /// </summary>
        public event Action Expired; 

        private BlackMarketContext.Tab _targetTab;
        /// <summary>
        /// Discount found for _targetTab during the last Refresh, or null when that tab has none;
        /// ProcessTimer reads its ExpirationTime.
        /// </summary>
        private Discount _event;

        /// <summary>
        /// HasDiscount is cleared at once so the previous tab's promo is hidden until the discounts
        /// are recomputed for the new tab.
        /// </summary>
        public void SetTargetForDiscount(BlackMarketContext.Tab targetTab)
        {
            HasDiscount.Set(false);
            _targetTab = targetTab;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadContext user)
        {

            // Below level 5 only the promo flag is cleared; the per-category flags and _event keep
            // the values from an earlier Refresh.
            if (user.Experience.Level < 5)
            {
                HasDiscount.Set(false);
                return;
            }

            // Reset before the scan so that a discount that no longer exists stops driving the
            // promo and the timer.
            _event = null;
            HasDiscount.Set(false);

            // Every enum value is visited; a value not handled by the switches below changes
            // nothing.
            var discountTypes = Enum.GetValues(typeof(StaticDiscountTypeId)).Cast<StaticDiscountTypeId>().ToList();
            foreach (var discountType in discountTypes)
            {
                var discount = user.GlobalEvents.StaticDiscounts.Get(discountType);

                // A missing discount clears only its category flag; the matching value string
                // keeps its last text.
                if (discount == null)
                {
                    switch (discountType)
                    {
                        case StaticDiscountTypeId.BlackMarket:
                            HasTroopsDiscount.Set(false);
                            break;
                        case StaticDiscountTypeId.Boosters:
                            HasBoostersDiscount.Set(false);
                            break;
                        case StaticDiscountTypeId.Resurrection:
                            HasResurrectionDiscount.Set(false);
                            break;
                    }
                    continue;
                }

                switch (discountType)
                {
                    case StaticDiscountTypeId.BlackMarket:
                        // The troops discount needs level 12. Below that the loop skips it and
                        // leaves HasTroopsDiscount as it was.
                        if (user.Experience.Level < 12)
                            continue;
                        HasTroopsDiscount.Set(true);
                        // For example, a Value of 20 gives "20%" here and "<ActiveEventText>
                        // -20%!" as the promo text.
                        TroopsDiscountValue.Set(string.Format("{0}%", discount.Value));
                        if (_targetTab == BlackMarketContext.Tab.Troops)
                        {
                            // Each tab matches one discount type, so at most one case per Refresh
                            // sets _event and PromoText.
                            HasDiscount.Set(true);
                            _event = discount;
                            PromoText.Set(string.Format("{0} -{1}%!", discount.Event.GlobalEventStaticDiscountData.ActiveEventText, discount.Value));
                        }
                        break;
                    case StaticDiscountTypeId.Boosters:
                        HasBoostersDiscount.Set(true);
                        BoostersDiscountValue.Set(string.Format("{0}%", discount.Value));
                        if (_targetTab == BlackMarketContext.Tab.Boosts)
                        {
                            HasDiscount.Set(true);
                            _event = discount;
                            PromoText.Set(string.Format("{0} -{1}%!", discount.Event.GlobalEventStaticDiscountData.ActiveEventText, discount.Value));
                        }
                        break;
                    case StaticDiscountTypeId.Resurrection:
                        HasResurrectionDiscount.Set(true);
                        ResurrectionDiscountValue.Set(string.Format("{0}%", discount.Value));
                        if (_targetTab == BlackMarketContext.Tab.Hospital)
                        {
                            HasDiscount.Set(true);
                            _event = discount;
                            PromoText.Set(string.Format("{0} -{1}%!", discount.Event.GlobalEventStaticDiscountData.ActiveEventText, discount.Value));
                        }
                        break;
                }
            }

            // Runs after the scan so that the timer uses the _event chosen in this pass.
            ProcessTimer(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            ProcessTimer(user);
        }

        private void ProcessTimer (UserReadContext user)
        {
            // Does nothing when there is no promo or no discount to time.
            if (!HasDiscount || _event == null)
                return;

            // For example, a discount that expires at 14:00, with a normalized time of 13:30,
            // leaves 30 minutes for Timer. On expiry Timer keeps its last text.
            var timeDiff =  _event.ExpirationTime - user.Normalization.Time;
            if (timeDiff.TotalSeconds <= 0)
            {
                if (Expired != null) Expired();
                return;
            }
            Timer.Set(FormatHelper.GetDateTimeString(timeDiff, DateFormatModes.Full, false, false, false, false));
        }
    }
}
