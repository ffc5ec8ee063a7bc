/*
 * Shows one discount as an entry in the global event selector. Its state (teaser, active, finished
 * and others) comes from GlobalEventsHelper, and that state decides the name, the countdown target
 * and the title. The state is recomputed at each normalization start, and the display is redrawn
 * only when the state changes. A click opens the black market on a category chosen by the
 * discount's first type id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.GlobalEvents
{
    public class GlobalEventDiscountItemContext : GlobalEventSelectorItemContext
    {
        /// <summary>
        /// Holds the discount state as an int, for the view to read.
        /// </summary>
        public readonly IntProperty   EventStateId  = new IntProperty();

        private Discount _discount;

        private GlobalEventsHelper.DisacountEventState _discountEventState;

        public override void Set(UserReadContext user, Params data)
        {
            // A missing discount or event returns before base.Set, so nothing is stored or shown
            // for this item.
            if (data.Discount == null || data.Discount.Event == null)
                return;

            _discount = data.Discount;
            // The state is computed before base.Set, so the overridden duration methods can
            // already read it if base.Set uses them.
            _discountEventState = GlobalEventsHelper.GetDiscountEventState(user, data.Discount);
            base.Set(user, data);
            SetInfo();
        }

        protected override void OnNormalizeStart(UserReadContext user)
        {
            if (_discount == null)
                return;

            // Only a change of state triggers SetInfo. Unchanged states skip the name and type
            // updates.
            var state = GlobalEventsHelper.GetDiscountEventState(user, _discount);
            if (_discountEventState == state)
                return;

            _discountEventState = state;
            SetInfo();
        }

        protected override TimeSpan GetDurationTime(UserReadContext user)
        {
            if (_discount == null)
                return TimeSpan.Zero;

            // Active and finished discounts count down to expiration, and teasers count down to
            // their start. For example, a teaser starting in 2 hours shows 2 hours, even though
            // its expiration is later.
            switch (_discountEventState)
            {
                case GlobalEventsHelper.DisacountEventState.ActiveDiscount:
                case GlobalEventsHelper.DisacountEventState.Finished:
                    return _discount.ExpirationTime - user.Normalization.Time;
                case GlobalEventsHelper.DisacountEventState.Teaser:
                    return _discount.StartTime - user.Normalization.Time;
                default:
                    return TimeSpan.Zero;
            }
        }

        protected override string GetDurationTitle(UserReadContext user)
        {
            var duration = Duration.Value ?? string.Empty;

            switch (_discountEventState)
            {
                case GlobalEventsHelper.DisacountEventState.ActiveDiscount:
                case GlobalEventsHelper.DisacountEventState.Finished:
                    // The deadline text is told whether the duration text is empty.
                    return TournamentHelper.GetTimeDeadlineText(String.IsNullOrEmpty(duration));
                case GlobalEventsHelper.DisacountEventState.Teaser:
                    return Localizer.Instance.Localize("forms-globalEventSelector-discount-leftTimeToStart");
                default:
                    return String.Empty;
            }
        }

        private void SetInfo()
        {
            if(_discount == null || _discount.Event == null)
                return;

            var discountStaticData = _discount.Event.GlobalEventStaticDiscountData;

            Name.Set(GetDiscountName(discountStaticData, _discountEventState));
            EventStateId.Set((int) _discountEventState);

            // Only the first type id is shown. With no type ids, TypeId keeps its previous value.
            if (discountStaticData.TypeIds != null && discountStaticData.TypeIds.Count > 0)
                TypeId.Set(discountStaticData.TypeIds[0]);
        }

        /// <summary>
        /// The name joins the state's event text, a space, and the localized discount value. For
        /// example, an upcoming event text of "Sale" gives "Sale " followed by the value text.
        /// Finished and any other state get an empty name.
        /// </summary>
        private static string GetDiscountName(GlobalEventStaticDiscountData discountStaticData, GlobalEventsHelper.DisacountEventState state)
        {
            var val = Localizer.Instance.Localize("forms-globalEventSelector-discount-value", discountStaticData.DiscountValue);

            switch (state)
            {
                case GlobalEventsHelper.DisacountEventState.Teaser:
                    return  string.Concat((string)discountStaticData.UpcomingEventText, " ", val);
                case GlobalEventsHelper.DisacountEventState.ActiveDiscount:
                    return  string.Concat((string)discountStaticData.ActiveEventText, " ", val);
                default:
                    return string.Empty;
            }
        }

        protected override void ClickListItem()
        {
            if(_discount == null || _discount.Event.GlobalEventStaticDiscountData.TypeIds == null)
                return;

            List<int> typeIds = _discount.Event.GlobalEventStaticDiscountData.TypeIds;
            // Boosts is used when there are no type ids, or when the first one matches none of the
            // cases below.
            Categories category = Categories.Boosts;

            if (typeIds.Count > 0)
            {
                // Only the first type id decides the category.
                var discountTypeId = (StaticDiscountTypeId) typeIds[0];

                switch (discountTypeId)
                {
                    case StaticDiscountTypeId.BlackMarket:
                        category = Categories.AttackingTroops;
                        break;
                    case StaticDiscountTypeId.Resurrection:
                        category = Categories.Hospital;
                        break;
                    case StaticDiscountTypeId.Gems:
                        category = Categories.GemChests;
                        break;
                }
            }

            AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(category));
        }
    }
}
