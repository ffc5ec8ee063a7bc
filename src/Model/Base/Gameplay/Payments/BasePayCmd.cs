/*
 * Sends store purchases to the game server as a payment command and applies the server's answer to
 * the local user. Subclasses build the request and call Init. PreEdit totals bonus gold from
 * first-deposit quests, the gift discount and an active trigger promotion. Edit replaces the
 * account with the one returned, then EditOnFullUserRefresh adds catalog gold for each purchase
 * the server accepted, logs each accepted purchase for tracking and raises one notification.
 * Output.Results is read by the same index as Purchases, so the two must stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Login;
using Assets.ViewModel.Base.Popups;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Payments
{
    /// <summary>
    /// The generic TIn is the request shape a subclass builds; every subclass shares Output, which
    /// carries the account and one validation result per purchase.
    /// </summary>
    public abstract class BasePayCmd<TIn> : UserEditCmd<TIn, BasePayCmd<TIn>.Output>
    {
        /// <summary>
        /// Position in this list pairs each purchase with Output.Results at the same index.
        /// </summary>
        protected readonly List<Assets.Dependencies.Payments.Purchase> Purchases;
        /// <summary>
        /// Bonus gold from promotions, used by EditOnFullUserRefresh as the starting total before
        /// per-purchase gold is added.
        /// </summary>
        protected long AdditionalBonus;

        //--------------------------------------
        //  Init
        //--------------------------------------

        protected BasePayCmd(List<Assets.Dependencies.Payments.Purchase> purchases)
        {
            EventCategory = EventCategory.Bank;

            Purchases = purchases;
        }

        //--------------------------------------
        //  Custom
        //--------------------------------------

        protected override void PreEdit(UserEditContext user, TIn input)
        {
            base.PreEdit(user, input);
            // Each source returns 0 when its promotion is absent, finished or not among the
            // purchases, so the sum is 0 when no promotion applies.
            AdditionalBonus = GetAggressivePacksBonus(user) + GetGiftDiscountBonus(user) + GetTriggerPackBonus(user);
        }

        protected override void Edit(UserEditContext user, TIn input, Output output)
        {
            // The server's account becomes the local state; the loop below only computes
            // notification amounts and does not add gold itself.
            user.Resources.UpdateAccount(output.Account);

            EditOnFullUserRefresh(user, input, output);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, TIn input, Output output)
        {
            // Example: with AdditionalBonus 50, a successful pack of 100 gold plus 20 bonus and a
            // failed second purchase, goldMoneyAdded ends at 170.
            var blueLightPointsSum = 0d;
            var isBlueLightActive = user.Bluelight.GetActive() != null;
            var goldMoneyAdded = AdditionalBonus;

            for (var i = 0; i < Purchases.Count; i++)
            {
                // Rejected purchases add no gold, no blue light points and no tracking event.
                if (output.Results[i] != PurchaseValidationResult.Success) continue;

                var purchase = Purchases[i];
                var blackMoneyByProduct = GetBlackMoneyCountByProduct(purchase);
                goldMoneyAdded += blackMoneyByProduct;

                if (isBlueLightActive)
                {
                    blueLightPointsSum += GetBlueLightPointsPerPurchase(user, purchase.ProductId);
                }

                AppModel.Social.Facebook.TrackingManager.LogPurchase(user.RawSocialData.SocialId, purchase.ProductId, blackMoneyByProduct);
            }

            // Only one notification is raised; when blue light points were earned, that
            // notification also carries the gold total, and the plain gold notification is used
            // only otherwise.
            if (blueLightPointsSum > 0)
            {
                // The long total is narrowed to int for the notification.
                user.Notifications.BlueLightAdded((int) goldMoneyAdded, blueLightPointsSum);
            }
            else if (goldMoneyAdded > 0)
            {
                user.Notifications.GoldMoneyAdded((int) goldMoneyAdded);
            }
        }

        /// <summary>
        /// Returns 0 when the product catalog is not loaded or has no entry for the id; otherwise
        /// the product's Amount is converted to points by the user's blue light state.
        /// </summary>
        private double GetBlueLightPointsPerPurchase(UserReadContext user, string productId)
        {
            if (AppModel.Payments.Products is null) return 0;

            var product = AppModel.Payments.Products.FirstOrDefault(p => p.ProductId.Equals(productId));
            if (product is null) return 0;

            var blueLightFactor = user.Bluelight.GetPointByPrice(product.Amount);
            return blueLightFactor;
        }

        /// <summary>
        /// Shows an error dialog whose only outcome restarts login: fault code -100 restarts with
        /// the Promo option and any other code, or a null fault, with Relogin.
        /// </summary>
        protected override void HandleError(FaultDto faultDto)
        {
            var e = new GlobalEventGameCmdError
            {
                Command = this,
                Message = AppModel.Errors.GetMessage(faultDto, ErrorSource.GameCommand),
                Buttons = ErrorDialogResult.Relogin,
                ResultProcessingAction = result =>
                {
                    var authOption = faultDto?.Code == -100
                        ? AuthOption.Promo
                        : AuthOption.Relogin;
                    AppViewModel.Login.RequestRestart(LoginParams.With(authOption));
                }
            };
            StaticEvent.DispatchEnqueue(e);
        }

        /// <summary>
        /// Adds the gold prize of each unfinished first-deposit quest whose platform-specific
        /// discount pack appears among the purchases; states whose quest or pack cannot be found
        /// are skipped.
        /// </summary>
        private long GetAggressivePacksBonus(UserReadContext user)
        {
            var depositStates = user.Quests.GetFirstDepositStates();
            if (depositStates.Count == 0) return 0;

            double bonus = 0;
            foreach (var state in depositStates)
            {
                if (state.StateId == QuestStateId.Completed) continue;

                var quest = user.Quests[state.QuestId];
                if (quest is null) continue;

                var discount = AppModel.Payments.GetDiscountPackByOs(quest.DepositDiscounts);
                if (discount is null) continue;

                var isPurchased = Purchases.Exists(p => string.Compare(p.ProductId, discount.ProductId) is 0);
                if (!isPurchased) continue;

                var userPrize = user.Quests.GetBonuses(quest, state);
                if (userPrize.Resources != null)
                {
                    bonus += userPrize.Resources.GoldMoney;
                }
            }

            // The double total is truncated toward zero when cast.
            return (long) bonus;
        }

        /// <summary>
        /// Same idea for the single gift-discount state: its quest's gold prize counts only if the
        /// discount pack for this platform was bought, and 0 is returned as soon as any lookup
        /// fails.
        /// </summary>
        private long GetGiftDiscountBonus(UserReadContext user)
        {
            var giftState = user.GlobalEvents.GiftDiscount;
            if (giftState is null || giftState.StateId is QuestStateId.Completed) return 0;

            var quest = user.Quests[giftState.QuestId];
            if (quest is null) return 0;

            var discount = AppModel.Payments.GetDiscountPackByOs(giftState.DiscountItems);
            if (discount is null) return 0;

            var isPurchased = Purchases.Exists(p => string.Compare(p.ProductId, discount.ProductId, StringComparison.OrdinalIgnoreCase) is 0);
            if (isPurchased == false) return 0;

            var userPrize = user.Quests.GetBonuses(quest, giftState);

            if (userPrize != null && userPrize.Resources != null)
            {
                return (long) userPrize.Resources.GoldMoney;
            }

            return 0;
        }

        /// <summary>
        /// If the active promotion's pack was bought, returns the gold of the pack's primary and
        /// secondary prizes plus the promotion's custom prize; e.g. 100 + no secondary + 25 gives
        /// 125.
        /// </summary>
        private long GetTriggerPackBonus(UserReadContext user)
        {
            var promotion = user.Triggers.GetActivePromotion();
            if (promotion is null) return 0;

            var triggerPack = AppModel.Triggers.GetPackById(promotion.TriggerPackId);
            if (triggerPack is null) return 0;

            // The pack is tied to a store product through PricePackId; the first catalog product
            // with that id is used.
            var product = AppModel.Payments.Products
                .FirstOrDefault(p => p.PricePackId == triggerPack.PricePackId);
            if (product is null) return 0;

            var isPurchased = Purchases.Exists(p => string.Compare(p.ProductId, product.ProductId, StringComparison.OrdinalIgnoreCase) is 0);
            if (isPurchased)
            {
                double bonus = 0;

                var primaryResources = triggerPack.PrimaryUserPrize?.Resources;
                var secondaryResources = triggerPack.SecondaryUserPrize?.Resources;
                var promotionResources = promotion.CustomPrize?.Resources;

                if (primaryResources != null)
                {
                    bonus += primaryResources.GoldMoney;
                }

                if (secondaryResources != null)
                {
                    bonus += secondaryResources.GoldMoney;
                }

                if (promotionResources != null)
                {
                    bonus += promotionResources.GoldMoney;
                }

                return (long) bonus;
            }

            return 0;
        }

        /// <summary>
        /// Catalog gold for one purchase: base gold plus bonus gold, e.g. 500 + 50 gives 550, or 0
        /// when the product id is not in the catalog.
        /// </summary>
        private static long GetBlackMoneyCountByProduct(Assets.Dependencies.Payments.Purchase purchase)
        {
            long goldMoneyCount = 0;
            var packLocal = AppModel.Payments.Products
                .FirstOrDefault(p => p.ProductId == purchase.ProductId);

            if (packLocal is null) return 0;

            goldMoneyCount += packLocal.GoldMoney + packLocal.GoldMoneyBonus;

            return goldMoneyCount;
        }

        //--------------------------------------
        //  Auxiliary types
        //--------------------------------------

        public class Output
        {
            [Json("a")] public UserAccount Account;
            /// <summary>
            /// One entry per purchase, in the order the purchases were sent.
            /// </summary>
            [Json("r")] public PurchaseValidationResult[] Results;
        }
    }

    /// <summary>
    /// Catalog entry for a store product; the code above matches by ProductId or PricePackId,
    /// credits GoldMoney plus GoldMoneyBonus, and converts Amount to blue light points.
    /// </summary>
    public class IapProduct
    {
        [Json("n")] public string ReferenceName;
        [Json("i")] public string ProductId;
        [Json("z")] public int PricePackId;
        [Json("g")] public long GoldMoney;
        [Json("b")] public long GoldMoneyBonus;
        [Json("a")] public double Amount;
        [Json("h")] public bool IsHidden;
        [Json("p")] public int PurchaseTier;
        [Json("e")] public int Economy;
        [Json("bo")] public bool IsBestOffer;
        [Json("po")] public bool IsPopularOffer;
        [JsonSkip] public string Price;
    }
}
