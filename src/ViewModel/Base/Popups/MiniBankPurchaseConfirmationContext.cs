/*
 * Holds four popup view models. The purchase confirmation state passes a price, callbacks, a
 * deadline and texts to the shared mini-bank base with no additional resources. The offer popup
 * closes when its offer is or becomes inactive, and marks a new promotion as read once. The gem
 * chest popup shows opened gems, and its texts depend on how many chests were opened. The alliance
 * cash popup recomputes the cash still needed for the next city level on every city change; it
 * closes when nothing is needed, and sends the crystal price through MiniBankHelper with the buy
 * command as the OK callback.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Cities.Commands;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Triggers.Commands;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.Bank;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Forms.Bunker;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.ViewModel.Base.Popups
{
    public class MiniBankPurchaseConfirmationContext : MiniBankContext<MiniBankPurchaseConfirmationContext.State>
    {
        public class State : BaseState
        {
            public State(Resources price, Action onOkcallback, string text = null, string buttonText = null, DateTime? deadline = null, Action<bool> callback = null)
                : base(price, null, onOkcallback, callback, deadline, text, buttonText)
            {
            }
        }
    }

    public class OfferPopupContext : PopupContextRefreshable<UserTriggerPromotion>
    {
        public readonly OfferInfoContext OfferInfo = new OfferInfoContext();

        /// <summary>
        /// An inactive offer closes the popup before the Deactivated handler is attached, so no
        /// unsubscribe is needed on that path.
        /// </summary>
        protected override void Initialize(UserReadContext user)
        {
            OfferInfo.Set(user, CurrentState);
            if (!OfferInfo.IsActive)
            {
                ClosePopup();
                return;
            }

            OfferInfo.Deactivated += OnOfferDeactivated;
            // Only new promotions are marked as read, and any error from that is kept quiet so
            // it does not open a second popup over this one.
            if (CurrentState.State != TriggerPromotionStateId.New)
            {
                return;
            }
            
            var command = new MarkTriggerPromotionsAsReadCmd(CurrentState.PromotionId);
            command.DisableErrorPopup();
            command.Execute();
        }

        /// <summary>
        /// Detaches the handler attached in Initialize.
        /// </summary>
        public override void OnClosed()
        {
            OfferInfo.Deactivated -= OnOfferDeactivated;
        }

        /// <summary>
        /// Closes the popup before buying, so the buy flow is not shown under it.
        /// </summary>
        public void OnOfferBuy()
        {
            ClosePopup();
            OfferInfo.BuyOffer();
        }

        private void OnOfferDeactivated()
        {
            Close(true);
        }
    }
    
    public class OpenGemChestPopupContext : PopupContext<OpenGemChestPopupContext.State>
    {
        public class State
        {
            public List<SceneObject> Gems;
            public bool ButtonGoToBlackMarket;
            public int ChestsCount;
        }

        public readonly StringProperty InfoText = new StringProperty();
        public readonly Collection<GemInfoContext> Gems = new Collection<GemInfoContext>();
        public readonly BoolProperty GoToBlackMarketShow = new BoolProperty(false);
        public readonly BoolProperty HideGems = new BoolProperty();

        /// <summary>
        /// One chest uses the single-chest text and hides nothing. Three chests use the count text
        /// with 3 and hide the gems list.
        /// </summary>
        protected override void Set()
        {
            GoToBlackMarketShow.Set(CurrentState.ButtonGoToBlackMarket);
            InfoText.Set(CurrentState.ChestsCount <= 1
                ? Localizer.Instance.Localize("popups-gems-openedChestPopup-info")
                : Localizer.Instance.Localize("popups-gems-openedAllChestsPopup-info", CurrentState.ChestsCount));
            HideGems.Set(CurrentState.ChestsCount > 1);

            // A null gem list leaves the Gems collection as it was.
            if (CurrentState.Gems == null)
            {
                return;
            }
            
            Gems.Set(CurrentState.Gems);
        }

        public void OpenGemsLab()
        {
            AppViewModel.Forms.Open(FormType.GemsForm,
                new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Activation });

            ClosePopup();
        }

        public override void ClosePopup()
        {
            Close(true);
        }
    }

    public class PurchaseAllianceCashPopupContext : PopupContextRefreshable<PurchaseAllianceCashPopupContext.State>
    {
        public class State
        {
            public bool CanUpgrade;
        }

        public readonly IntProperty RequiredAllianceCash = new IntProperty();
        public readonly IntProperty Price = new IntProperty();
        public readonly BoolProperty CanUpgrade = new BoolProperty();
        public readonly BoolProperty HasRequirements = new BoolProperty();
        public readonly IntProperty InfluenceBonus = new IntProperty();
        public readonly StringProperty UpgradeTime = new StringProperty();
        public readonly IntProperty ResourcesReturnPercent = new IntProperty();

        private double _requiredCash;

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.City.OnChanged);
        }

        /// <summary>
        /// Closes when there is no city, when an upgrade is already running, or when the cash for
        /// the next level is already covered.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (user.Alliance.City == null || user.Alliance.City.UpgradeFinishTime.HasValue)
            {
                ClosePopup();
                return;
            }

            var data = StaticData.Current.AllianceCityData;

            var info = data.GetCityLevelInfo(user.Alliance.City.Level + 1);
            var city = user.Alliance.City;

            // Cash still needed for the next level; for example, a price of 1000 with 800 held
            // gives 200.
            _requiredCash = info.UpgradePriceCash - city.Resources.Cash;
            if (_requiredCash <= double.Epsilon)
            {
                ClosePopup();
                return;
            }

            // Only these buyable statuses allow upgrading; HasRequirements is set when the state
            // allows an upgrade but the status does not.
            var canBuyByLevel = city.Buyable.Status == BuyableStatus.NotEnoughResources ||
                                city.Buyable.Status == BuyableStatus.CanBeBought;

            InfluenceBonus.Set(info.StaticInfluenceBonus);
            CanUpgrade.Set(CurrentState.CanUpgrade && canBuyByLevel);
            UpgradeTime.Set(FormatHelper.GetDateTimeString(TimeSpan.FromHours(info.UpgradeTimeHrs),
                DateFormatModes.ThreeValues, false, false, false, false));

            // The coefficient is shown as a whole percent and truncated, so 0.255 shows 25.
            ResourcesReturnPercent.Set((int)(data.DowngradeWhenUpgradeReturnResourcesCoeff * 100));

            RequiredAllianceCash.Set((int)_requiredCash);
            // The crystal price rounds half away from zero; 125 cash at 0.5 crystals each is 62.5,
            // shown as 63. The cash figure itself is truncated to an int.
            Price.Set((int)Math.Round(_requiredCash * data.AllianceCashPriceCrystals, MidpointRounding.AwayFromZero));
            HasRequirements.Set(!canBuyByLevel && CurrentState.CanUpgrade);
        }

        /// <summary>
        /// The gold money price is computed unrounded from the same rate. The buy command is given
        /// as the OK callback rather than run here, and closes this popup once it finishes.
        /// </summary>
        public void OnPurchase()
        {
            var missingParams = new MiniBankHelper.Params
            {
                Price = Resources.FromGoldMoney(_requiredCash * StaticData.Current.AllianceCityData.AllianceCashPriceCrystals),
                OnOkCallback = new BuyCashCmd(CanUpgrade)
                    .IfFinished(ClosePopup)
                    .Execute
            };

            MiniBankHelper.ValidatePurchase(missingParams);
        }
    }
}
