using System;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Common.Misc;
using Assets.Model.Common.Logging;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Common.Misc
{
    internal static class MiniBankHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly ResourceTypeId[] ResPackTypesWithStorage =
        {
            ResourceTypeId.Money, ResourceTypeId.Uranium, ResourceTypeId.Titanite, ResourceTypeId.Biochips
        };

        private static readonly PopupType[] PopupTypesRemainingOpened =
        {
            PopupType.MissingResourcesAdvancedPopup, PopupType.ChangeNamePopup,
        };

        public struct Params
        {
            public Resources Price;
            public BlackMarketItem BuyingItem;
            public Action OnOkCallback;
            public Action<bool> OnCallbackWithBool;
            public bool IsBought;
            public string DescriptionText;
            public string ButtonText;
            public int Count;
        }

        public static void ValidatePurchase(Params data)
        {
            // At least one callback is required, because otherwise there would be nothing to run
            // once the purchase is approved.
            if (data.OnOkCallback == null && data.OnCallbackWithBool == null)
            {
                Log.Error("MiniBankHelper: Callback is null");
                return;
            }

            // Any open popup except those in PopupTypesRemainingOpened is closed before
            // validation, so the popup opened below is not stacked over an unrelated one.
            if (CheckNeedToClosePopups())
            {
                AppViewModel.Popups.CloseAllPopups();
            }

            // The checks run in a fixed order: missing resources, then storage limits, then the
            // premium-currency confirmation, then direct completion. Each opened popup ends
            // validation and takes over the callbacks.
            if (TryOpenMissingResourcesPopup(data.Price))
            {
                return;
            }

            if (TryOpenResPackPopup(data.BuyingItem, data.OnCallbackWithBool, data.IsBought,
                data.Count != 0 ? data.Count : 1, data.OnOkCallback))
            {
                return;
            }

            // Any GoldMoney in the price needs confirmation, even when both callbacks could run
            // directly. The bool callback is only reached through this popup; if the price has no
            // GoldMoney and only the bool callback is set, nothing is invoked.
            if (data.Price != null && MathHelper.IsGreaterThanZero(data.Price.GoldMoney))
            {
                AppViewModel.Alerts.Open(PopupType.PurchaseCurrencyConfirmationPopup,
                    new MiniBankPurchaseConfirmationContext.State(
                        data.Price, data.OnOkCallback, data.DescriptionText, data.ButtonText, callback: data.OnCallbackWithBool));
            }
            else if (data.OnOkCallback != null)
            {
                data.OnOkCallback.Invoke();
            }
        }

        public static Resources GetMissingResources(this UserReadContext user, Resources cost)
        {
            if (cost == null) return null;

            // The player's resources are cloned before flooring, so the stored values keep their
            // fractions. For example, with 9.7 Money against a price of 10, the floored 9 leaves 1
            // missing instead of 0.3.
            var flooredResources = user.Resources.Raw.Clone();
            flooredResources.Floor();
            var price = cost.Clone();
            var result = price.Substract(flooredResources);
            ValidateResourcesDiff(cost, result);

            // Each resource that the price does not use was zeroed in ValidateResourcesDiff, so a
            // negative or zero value here means the player has enough of it. The result is null
            // only when every resource is covered.
            var isNoResources =
                result.Money <= 0 && result.Uranium <= 0 && result.Titanite <= 0 && result.GoldMoney <= 0 &&
                result.BlackCrystals <= 0 && result.Biochips <= 0 && result.ConstructionItems <= 0;

            return isNoResources ? null : result;
        }

        public static bool CheckAndOpen(UserReadContext user, Resources cost)
        {
            var currentResources = user.Resources.Raw;
            // Cloned so subtracting does not alter the caller's cost.
            var demandResources = cost.Clone();
            var missing = demandResources.Substract(currentResources);

            // Enough resources is decided again here; the missing amount computed above is only
            // used to fill the popup.
            var result = CheckIfEnoungResources(user, cost);
            if (!result)
            {
                AppViewModel.Popups.Open(PopupType.MissingGoldMoneyPopup,
                    new MissingGoldMoneyContext.State()
                    {
                        MissingResources = missing

                    });
            }
            return result;
        }

        public static bool CheckIfEnoungResources(UserReadContext user, Resources cost)
        {
            var currentResources = user.Resources.Raw;
            var demandResouces = cost.Clone();
            var missing = demandResouces.Substract(currentResources);
            // Each resource must be fully covered; a shortfall in any single one fails the check.
            return missing.Money <= 0 && missing.Uranium <= 0 && missing.Titanite <= 0 && missing.GoldMoney <= 0;
        }

        private static void ValidateResourcesDiff(Resources price, Resources diff)
        {
            if (price == null || diff == null) return;

            // A resource the price does not ask for comes out of the subtraction as the negated
            // balance. Zeroing it keeps it out of the missing set even if the balance is somehow
            // negative.
            if (MathHelper.IsZero(price.GoldMoney)) { diff.GoldMoney = 0; }
            if (MathHelper.IsZero(price.Uranium)) { diff.Uranium = 0; }
            if (MathHelper.IsZero(price.Titanite)) { diff.Titanite = 0; }
            if (MathHelper.IsZero(price.Money)) { diff.Money = 0; }
            if (MathHelper.IsZero(price.BlackCrystals)) { diff.BlackCrystals = 0; }
            if (MathHelper.IsZero(price.Biochips)) { diff.Biochips = 0; }
            if (MathHelper.IsZero(price.ConstructionItems)) { diff.ConstructionItems = 0; }
        }

        public static bool TryOpenMissingResourcesPopup(Resources cost,
            DragonResources missingDragonResources = null, int missingDragonPoints = 0,
            MissingResourcesMode mode = MissingResourcesMode.VariaResourcesInfo, Action onOkCallback = null)
        {
            bool isOpened;
            // This overload reads the user itself and disposes it before returning, so callers
            // that already hold a context should use the other overload.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                isOpened = TryOpenMissingResourcesPopup(user, cost, missingDragonResources, missingDragonPoints,
                    mode, onOkCallback);
            }
            return isOpened;
        }

        public static bool TryOpenMissingResourcesPopup(UserReadContext user, Resources price, 
            DragonResources missingDragonResources = null, int missingDragonPoints = 0,
            MissingResourcesMode mode = MissingResourcesMode.VariaResourcesInfo, Action onOkCallback = null)
        {
            var diff = GetMissingResources(user, price);

            // Dragon shortages open the popup on their own, even when the price itself is covered.
            var isOpened = diff != null || missingDragonResources != null || missingDragonPoints > 0;
            if (isOpened)
            {
                var dragonPoints = missingDragonPoints;
                OpenMissingResourcesPopup(price, null, missingDragonResources, dragonPoints, mode, onOkCallback: onOkCallback);
            }

            return isOpened;
        }

        public static void OpenMissingResourcesPopup(Resources cost,
            AdditionalResources additionalResources = null, DragonResources missingDragonResources = null,
            int missingDragonPoints = 0, MissingResourcesMode mode = MissingResourcesMode.VariaResourcesInfo,
            string descriptionText = null, Action onOkCallback = null)
        {
            var state = new MiniBankMissingResourcesContext.State(new MiniBankMissingResourcesContext.State.Params
            {
                Price = cost,
                AdditionalRes = additionalResources,
                DragonPoints = missingDragonPoints,
                DragonResources = missingDragonResources,
                Mode = mode,
                DescriptionText = descriptionText,
                OnOkCallback = onOkCallback
            });

            // A price made only of GoldMoney uses the simple alert. Every other price, including a
            // null one with only dragon shortages, uses the advanced popup.
            var isSimple = cost != null
                           && MathHelper.IsGreaterThanZero(cost.FromType(ResourceTypeId.GoldMoney))
                           && !cost.MoreThenOneResource();
            if (isSimple)
            {
                AppViewModel.Alerts.Open(PopupType.MissingResourcesSimplePopup, state);
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.MissingResourcesAdvancedPopup, state);
            }
        }

        private static bool CheckNeedToClosePopups()
        {
            return AppViewModel.Popups.OpenedPopupType != null
                   && !PopupTypesRemainingOpened.Contains(AppViewModel.Popups.OpenedPopupType.Value);
        }

        private static bool TryOpenResPackPopup(BlackMarketItem bmItem, Action<bool> callbackWithBool,
            bool isBought, int itemsCount, Action callback = null)
        {
            if (bmItem == null || bmItem.ResourcesData == null)
            {
                return false;
            }

            var resources = bmItem.ResourcesData.Resources.ToResourcesType();

            // Only packs whose resource type is listed in ResPackTypesWithStorage go through the
            // storage check; any other pack returns false and falls through to the
            // premium-currency step.
            if (!ResPackTypesWithStorage.Contains(resources)) return false;

            LostResourcesParams lost;
            Resources cost;
            using (var user = AppModel.ReadUser())
            {
                lost = BlackMarketItemHelper.CheckStoreCapacity(user, bmItem, itemsCount,
                    bmItem.ConstructionPointsData != null && bmItem.ConstructionPointsData.ConstructionPoints > 0);
                cost = bmItem.GetPrice(user);
            }

            var isPreShop = AppViewModel.Forms.CurrentForm == null || AppViewModel.Forms.CurrentForm.Type != FormType.BlackMarketForm;

            // The pack popup is skipped only when no resources would be lost and either the
            // purchase is already bought or the black market form is not the current form. Inside
            // the black market, a purchase that is not yet bought always gets the popup.
            if ((isPreShop || isBought) && (lost == null || lost.IsEmpty))
            {
                return false;
            }

            AppViewModel.Alerts.Open(PopupType.ResourcePackBuyingPopup,
                new ResourcePackBuyingPopupContext.State
                {
                    Price = cost,
                    ResourcesWillLost = lost ?? new LostResourcesParams { Res = Resources.Zero },
                    SetChoice = choice =>
                    {
                        if (callbackWithBool != null) callbackWithBool(choice);
                        if (choice && callback != null) callback();
                    }
                });
            return true;
        }
    }
}
