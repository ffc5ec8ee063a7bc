/*
 * Shows a popup for a purchase the player cannot yet afford and routes them to the form where the
 * shortfall can be covered. On setup and on each normalized refresh it recomputes the missing
 * resources from the stored price, and closes itself and runs the OK callback once nothing is
 * missing. Otherwise it derives a kind and a black market category from the shortfall. The kind
 * picks the localized texts and the form opened on OK; the category narrows that form. For money,
 * titanite or uranium shortfalls outside Normal mode it also lists resource pack offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.ViewModel.Base.Forms.Dragon;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Common.Misc;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.ViewModel.Base.Popups
{
    public class MiniBankMissingResourcesContext : MiniBankContext<MiniBankMissingResourcesContext.State>
    {
        /// <summary>
        /// Immutable popup input; the dragon price, dragon points and mode live here, and the rest
        /// is forwarded to the base state with no result callback or deadline.
        /// </summary>
        public class State : BaseState
        {
            /// <summary>
            /// Bundles the constructor arguments so callers can set only the fields they need by
            /// name.
            /// </summary>
            public struct Params
            {
                public MissingResourcesMode Mode;
                public Resources Price;
                public DragonResources DragonResources;
                public AdditionalResources AdditionalRes;
                public Action OnOkCallback;
                public double DragonPoints;
                public string DescriptionText;
            }

            public readonly DragonResources DragonResourcesPrice;
            public readonly double DragonPoints;
            public readonly MissingResourcesMode Mode;

            public State(Params data)
                : base(data.Price, data.AdditionalRes, data.OnOkCallback, null, null, data.DescriptionText)
            {
                Mode = data.Mode;
                DragonResourcesPrice = data.DragonResources;
                DragonPoints = data.DragonPoints;
            }
        }

        /// <summary>
        /// Coarse class of the shortfall, chosen by GetKindId; FillText and
        /// HandleMissingResourcesClick both switch on it, so a new value needs a case in each.
        /// </summary>
        private enum KindIds
        {
            Unknown,
            Resources,
            ConstructionBlocks,
            GoldMoney,
            UpgradeItems,
            BlackCrystals,
            Biochips,
            DragonResources
        }

        /// <summary>
        /// Passed to FormsHelper.ValidateBuildingExistance before the bioreactor form is opened for
        /// a biochip shortfall.
        /// </summary>
        private const int BioreactorBuildingId = 149;

        /// <summary>
        /// Resource pack offers shown under the shortfall; set to null when no packs apply.
        /// </summary>
        public readonly ContextList<BlackMarketResourcesItemsContext> ResourcePacksList = new ContextList<BlackMarketResourcesItemsContext>();

        private KindIds _kindId;
        /// <summary>
        /// Starts at -1, which is not a real category, so GetIfHasItems finds no owned items until
        /// SetKindAndCategory has run.
        /// </summary>
        private Categories _category = (Categories)(-1);

        /// <summary>
        /// Only these resource types have pack offers; any other shortfall type leaves
        /// ResourcePacksList empty.
        /// </summary>
        private readonly ResourceTypeId[] _resTypesWithPacks = new[] { ResourceTypeId.Money, ResourceTypeId.Titanite, ResourceTypeId.Uranium };


        /// <summary>
        /// Black market changes can alter which pack offers and owned items apply; the normalized
        /// refresh is enabled only when there is a price, because RefreshOnNormalized reads it.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);

            if (CurrentState != null && CurrentState.Price != null)
            {
                Subscriber.EnableOnNormalized();
            }
        }

        /// <summary>
        /// Keeps the shown shortfall and pack offers current as the player's stock changes, and
        /// closes the popup as soon as the whole price becomes affordable.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var missingResources = GetPrice(user, CurrentState.Price);
            Resources.Set(user, missingResources, additionalRes: CurrentState.AdditionalRes);
            ResourcePacksList.Set(SetResourcePacksOffers(user, missingResources, CurrentState.Mode));
            TryClosePopup(missingResources);
        }

        /// <summary>
        /// The close check runs first, so a price that is already affordable closes the popup and
        /// fires the callback before any view data is filled.
        /// </summary>
        protected override void SetInfo(UserReadContext user)
        {
            var missingResources = user.GetMissingResources(CurrentState.Price);
            if (TryClosePopup(missingResources))
            {
                return;
            }

            SetKindAndCategory(missingResources);

            DragonResources.Set(CurrentState.DragonResourcesPrice, dragonPoints: CurrentState.DragonPoints);
            ResourcePacksList.Set(SetResourcePacksOffers(user, missingResources, CurrentState.Mode));
        }

        /// <summary>
        /// Returns null in Normal mode or when the shortfall's type has no packs. A null shortfall
        /// outside Normal mode skips the type check and goes to the provider.
        /// </summary>
        private IEnumerable<BlackMarketItemBaseContext.Parameters> SetResourcePacksOffers(UserReadContext user, Resources missingResources, MissingResourcesMode mode)
        {
            if (mode == MissingResourcesMode.Normal
              || missingResources != null && !_resTypesWithPacks.Contains(missingResources.ToResourcesType()))
            {
                return null;
            }

            var list = BlackMarketItemsProvider.GetResPackItemsParametersList(user, missingResources).ToList();
            BlackMarketItemsProvider.SetListIndexFlag(list);

            return list;
        }

        /// <summary>
        /// Ignores the price argument and always measures the shortfall against the state's price.
        /// </summary>
        protected override Resources GetPrice(UserReadContext user, Resources price)
        {
            return user.GetMissingResources(CurrentState.Price);
        }

        /// <summary>
        /// Picks localization keys from the current kind and mode, then localizes them.
        /// UpgradeItems goes through GetIfHasItems, which returns false for it, so it always gets
        /// the black market texts.
        /// </summary>
        protected override void FillText(UserReadContext user, out string descriptionText, out string buttonText)
        {
            switch (_kindId)
            {
                case KindIds.Resources:
                case KindIds.ConstructionBlocks:
                case KindIds.UpgradeItems:
                case KindIds.Biochips:
                    // Owned items of the right kind send the player to My Items instead of a shop.
                    if (GetIfHasItems(user, _kindId))
                    {
                        buttonText = "popups-purchaseConfirmationContext-goToMyitems";
                        descriptionText = CurrentState.Mode == MissingResourcesMode.Normal
                            ? "popups-purchaseConfirmationContext-notEnoughResourcesGoToMyitems"
                            : "popups-purchaseConfirmationContext-notEnoughResourcesGoToMyitems-shortVariant";
                    }
                    else if (_kindId == KindIds.Biochips)
                    {
                        buttonText = "forms-common-buttonToBioreachtor";
                        descriptionText = "popups-MissingGoldMoneyPopup-notEnoughBiochips";
                    }
                    else
                    {
                        buttonText = "popups-MissingGoldMoneyPopup-buttonToBlackMarket";
                        descriptionText = CurrentState.Mode == MissingResourcesMode.Normal
                            ? "popups-MissingGoldMoneyPopup-notEnoughResources"
                            : "popups-MissingGoldMoneyPopup-notEnoughResources-shortVariant";
                    }

                    break;
                case KindIds.GoldMoney:
                    buttonText = "forms-common-buttonToBank";
                    descriptionText = "popups-MissingGoldMoneyPopup-notEnoughGoldMoney";
                    break;
                case KindIds.BlackCrystals:
                    buttonText = "global-app_ok";
                    descriptionText = "popups-MissingGoldMoneyPopup-notEnoughBlackCrystals";
                    break;
                // Nonzero dragon points offer a trip to battles, otherwise only OK. With points 5
                // and no dragon price, or a price whose GetAny is zero, the text is the
                // not-enough-points one; with points 5 and a dragon price of 3 it is the dragon
                // resources one.
                case KindIds.DragonResources:
                    buttonText = !MathHelper.IsZero(CurrentState.DragonPoints)
                        ? "popup-dragonAbilityInfo-notEnoughPoints-goToBattles"
                        : "global-app_ok";

                    descriptionText = (CurrentState.DragonResourcesPrice == null || MathHelper.IsZero(CurrentState.DragonResourcesPrice.GetAny()))
                                      && MathHelper.IsGreaterThanZero(CurrentState.DragonPoints)
                        ? "popup-dragonAbilityInfo-notEnoughPoints"
                        : "popup-dragonAbilityInfo-notEnoughDragonResources";
                    break;
                default:
                    buttonText = "global-app_ok";
                    descriptionText = "model-logic-errorManager-notEnoughResources";
                    break;
            }

            if (!String.IsNullOrEmpty(buttonText))
            {
                buttonText = Localizer.Instance.Localize(buttonText);
            }

            if (!String.IsNullOrEmpty(descriptionText))
            {
                descriptionText = Localizer.Instance.Localize(descriptionText);
            }
        }

        private void SetKindAndCategory(Resources missingResources)
        {
            _kindId = GetKindId(missingResources, CurrentState.DragonResourcesPrice, CurrentState.AdditionalRes, CurrentState.DragonPoints);
            _category = GetCategory(missingResources, CurrentState.AdditionalRes);
        }

        /// <summary>
        /// Returns true only when nothing is missing. It then closes the popup and runs the OK
        /// callback as if the player had confirmed. Positive dragon points in the state always
        /// count as missing, so such a popup never closes here.
        /// </summary>
        private bool TryClosePopup(Resources missingResources)
        {
            if (CheckMissingResources(missingResources, CurrentState.DragonResourcesPrice, CurrentState.AdditionalRes, CurrentState.DragonPoints))
            {
                return false;
            }

            ClosePopup();
            if (CurrentState.OnOkCallback != null)
            {
                CurrentState.OnOkCallback();
            }

            return true;
        }

        /// <summary>
        /// True when any source still lacks something: additional resources, dragon points, dragon
        /// resources or ordinary resources.
        /// </summary>
        private static bool CheckMissingResources(Resources missingResources, DragonResources dragonResources, AdditionalResources additionalResources, double dragonPoints)
        {
            return additionalResources != null && additionalResources.CheckAdditionalResources() ||
                   MathHelper.IsGreaterThanZero(dragonPoints) ||
                   dragonResources != null && MathHelper.IsGreaterThanZero(dragonResources.GetAny()) ||
                   missingResources != null && MathHelper.IsGreaterThanZero(missingResources.GetAny());
        }

        /// <summary>
        /// Reads a fresh shortfall and recomputes kind and category, so the target form matches the
        /// player's current stock.
        /// </summary>
        private void HandleMissingResourcesClick()
        {
            Resources missingResources;
            using (var userContext = AppModel.ReadUserOrUseCurrent())
            {
                missingResources = userContext.GetMissingResources(CurrentState.Price);
            }

            SetKindAndCategory(missingResources);
            switch (_kindId)
            {
                case KindIds.Resources:
                case KindIds.ConstructionBlocks:
                case KindIds.Biochips:
                    // The read context is disposed by the using block before any form is opened.
                    bool hasItems;
                    using (var user = AppModel.ReadUser())
                    {
                        hasItems = GetIfHasItems(user, _kindId);
                    }

                    if (hasItems)
                    {
                        AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State(_category));
                    }
                    else if (_kindId == KindIds.Biochips)
                    {
                        // The bioreactor form opens only if the building exists; otherwise nothing
                        // opens for biochips.
                        if (FormsHelper.ValidateBuildingExistance(BioreactorBuildingId))
                        {
                            AppViewModel.Forms.Open(FormType.BioreactorForm);
                        }
                    }
                    else
                    {
                        AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(_category));
                    }

                    break;
                case KindIds.GoldMoney:
                    AppViewModel.Forms.Open(FormType.BankForm);
                    break;
                case KindIds.UpgradeItems:
                    AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.UpgradeItems));
                    break;
                // With zero dragon points nothing opens. BlackCrystals and Unknown also open no
                // form and only close.
                case KindIds.DragonResources:
                    if (!MathHelper.IsZero(CurrentState.DragonPoints))
                    {
                        AppViewModel.Forms.Open(FormType.DragonInfoForm,
                            new DragonInfoContext.State(DragonInfoContext.Tab.Battle));
                    }
                    break;
            }

            OnClose();
        }

        /// <summary>
        /// Construction blocks are matched through the black market type for construction points.
        /// Resources and biochips are matched by category, which must already be set. Every other
        /// kind counts as having no items.
        /// </summary>
        private bool GetIfHasItems(UserReadContext user, KindIds kindIds)
        {
            switch (kindIds)
            {
                case KindIds.ConstructionBlocks:
                    var bmiTtpe = StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.ConstructionPoints);
                    return bmiTtpe != null && user.BlackMarket.HasItems(bmiTtpe);
                case KindIds.Resources:
                case KindIds.Biochips:
                    return _category >= 0 && GetIfHasResources(user, _category);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks in a fixed priority and the first hit wins. Money, uranium, titanite and
        /// construction items come first, then gold money, black crystals and biochips, then
        /// additional resources, then dragon data. For example, gold money 10 plus biochips 2 gives
        /// GoldMoney. A construction item shortfall gives Resources; ConstructionBlocks comes only
        /// from additional resources.
        /// </summary>
        private static KindIds GetKindId(Resources missingResources, DragonResources dragonResources, AdditionalResources additionalResources, double dragonPoints)
        {
            if (missingResources != null)
            {
                if (MathHelper.IsGreaterThanZero(missingResources.Money))
                    return KindIds.Resources;
                if (MathHelper.IsGreaterThanZero(missingResources.Uranium))
                    return KindIds.Resources;
                if (MathHelper.IsGreaterThanZero(missingResources.Titanite))
                    return KindIds.Resources;
                if (MathHelper.IsGreaterThanZero(missingResources.ConstructionItems))
                    return KindIds.Resources;

                if (MathHelper.IsGreaterThanZero(missingResources.GoldMoney))
                    return KindIds.GoldMoney;
                if (MathHelper.IsGreaterThanZero(missingResources.BlackCrystals))
                    return KindIds.BlackCrystals;
                if (MathHelper.IsGreaterThanZero(missingResources.Biochips))
                    return KindIds.Biochips;
            }

            if (additionalResources != null)
            {
                if (additionalResources.ConstructionBlocks > 0)
                    return KindIds.ConstructionBlocks;
                if (additionalResources.UpgradeBuilding > 0)
                    return KindIds.UpgradeItems;
                if (additionalResources.UpgradeTechnology1 > 0)
                    return KindIds.UpgradeItems;
                if (additionalResources.UpgradeTechnology2 > 0)
                    return KindIds.UpgradeItems;
            }

            if (MathHelper.IsGreaterThanZero(dragonPoints) ||
                dragonResources != null && MathHelper.IsGreaterThanZero(dragonResources.GetAny()))
            {
                return KindIds.DragonResources;
            }

            return KindIds.Unknown;
        }

        /// <summary>
        /// Uses its own order and falls back to UpgradeItems. A gold-money-only shortfall therefore
        /// gets UpgradeItems, which its GoldMoney handling never reads.
        /// </summary>
        private static Categories GetCategory(Resources missingResources, AdditionalResources additionalResources)
        {
            if (missingResources != null)
            {
                if (MathHelper.IsGreaterThanZero(missingResources.Money))
                    return Categories.MoneyKits;
                if (MathHelper.IsGreaterThanZero(missingResources.Uranium))
                    return Categories.UraniumKits;
                if (MathHelper.IsGreaterThanZero(missingResources.Titanite))
                    return Categories.TitaniteKits;
                if (MathHelper.IsGreaterThanZero(missingResources.Biochips))
                    return Categories.ResourceItems;
                if (MathHelper.IsGreaterThanZero(missingResources.ConstructionItems))
                    return Categories.ConstructionItems;
            }

            if (additionalResources != null && additionalResources.ConstructionBlocks > 0)
                return Categories.SpecialItems;

            return Categories.UpgradeItems;
        }

        /// <summary>
        /// Maps the category to a resource type and then scans the player's bought black market
        /// items. It returns true on the first item whose resources resolve to that type, and skips
        /// types that are unknown or have no resource data.
        /// </summary>
        private static bool GetIfHasResources(UserReadContext user, Categories category)
        {
            ResourceTypeId resourceType;
            switch (category)
            {
                case Categories.MoneyKits:
                    resourceType = ResourceTypeId.Money;
                    break;
                case Categories.UraniumKits:
                    resourceType = ResourceTypeId.Uranium;
                    break;
                case Categories.TitaniteKits:
                    resourceType = ResourceTypeId.Titanite;
                    break;
                case Categories.ConstructionItems:
                    resourceType = ResourceTypeId.ConstructionItems;
                    break;
                case Categories.ResourceItems:
                    resourceType = ResourceTypeId.Biochips;
                    break;
                default:
                    return false;
            }

            foreach (var pair in user.BlackMarket.BoughtItems)
            {
                var bmiType = StaticData.Current.BlackMarketData.GetType(pair.Key);
                if (bmiType == null || bmiType.ResourcesData == null)
                {
                    continue;
                }

                if (resourceType == bmiType.ResourcesData.Resources.ToResourcesType())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Routing runs before all popups are closed, so the opened form is not part of what gets
        /// closed.
        /// </summary>
        public override void OnOkClick()
        {
            HandleMissingResourcesClick();
            AppViewModel.Popups.CloseAllPopups();
        }
    }
}
