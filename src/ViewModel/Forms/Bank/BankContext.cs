/*
 * Builds the bank form: a list of store products, an optional first-deposit pack and an optional
 * special discount offer. Refresh rebuilds all three whenever quest states or the product list
 * change, because Subscribe ties it to both events. Each product or discount is shown through a
 * BankItem, which formats prices, bonus labels and offer titles, runs the special-offer countdown
 * and starts the purchase. The embedded AggressivePackContext receives the first-deposit quest
 * state and renders the pack.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Payments;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;
using System;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;

namespace Assets.ViewModel.Forms.Bank
{
    public class BankContext : FormContext<BankContext>
    {
        public readonly BoolProperty ShowAggressivePack = new BoolProperty();
        public readonly BoolProperty ShowSpecialOffer = new BoolProperty();
        public readonly BankItem SpecialOffer = new BankItem();
        public readonly Collection<BankItem> BankItems = new Collection<BankItem>();
        public readonly AggressivePackContext AggressivePack = new AggressivePackContext();

        /// <summary>
        /// Besides returning false, shows a "not available" message box when there are no visible
        /// products, so callers need not report it.
        /// </summary>
        public static bool IsCanBeShown()
        {
            var products = AppModel.Payments.VisibleProducts;
            if (products != null && products.AotCount() > 0)
                return true;

            AppViewModel.Dialogs.OpenMessageBox(Localization.Get("forms-bank-notAvailable"), DialogResult.Ok);
            return false;
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-bank-headerTitle");
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
        }

        protected override void Refresh(UserReadContext user)
        {
            BankItems.Set(AppModel.Payments.VisibleProducts);
            var firstDepositState = user.Quests.GetFirstDepositState();
            // The pack is shown only while a first-deposit quest exists and is not completed;
            // items are not switched here.
            if (firstDepositState != null && firstDepositState.StateId != QuestStateId.Completed)
            {
                ShowAggressivePack.Set(true);
                AggressivePack.Set(user, firstDepositState, false);
            }
            else
                ShowAggressivePack.Set(false);

            if (user.GlobalEvents.GiftDiscount == null)
            {
                ShowSpecialOffer.Set(false);
                return;
            }

            var stateRef = new UserRef<QuestState>(user, user.GlobalEvents.GiftDiscount);
            var state = stateRef.Get(user);
            // If the gift discount state cannot be resolved, the offer's visibility stays as it
            // was.
            if (state == null) return;
            var info = AppModel.Payments.GetDiscountPackByOs(state.DiscountItems);
            // Stays 0 when no discount data exists or the prototype id has no entry, since
            // TryGetValue then writes 0.
            int attempts = 0;
            if (user.Quests.DiscountData != null && user.Quests.DiscountData.DiscountsLeftByPrototypeId != null)
                user.Quests.DiscountData.DiscountsLeftByPrototypeId.TryGetValue(state.PrototypeId, out attempts);
            SpecialOffer.Set(info, attempts);
            ShowSpecialOffer.Set(true);
        }
    }

    /// <summary>
    /// Serves both as a regular product row, filled by Set(IapProduct), and as the special offer,
    /// filled by Set(QuestDepositDiscount, int); OnClickBuy buys whichever product was found.
    /// </summary>
    public class BankItem : RefreshableContext, ISettableContext<IapProduct>
    {
        private IapProduct _product;
        private QuestDepositDiscount _discount;

        public readonly IntProperty Tier = new IntProperty();
        public readonly LongProperty Amount = new LongProperty();
        public readonly StringProperty Price = new StringProperty();
        public readonly StringProperty OldPrice = new StringProperty();
        public readonly StringProperty OfferValue = new StringProperty();
        public readonly StringProperty OfferTitle = new StringProperty();

        public readonly StringProperty SpecialOfferTime = new StringProperty();
        public readonly StringProperty DiscountAttempts = new StringProperty();
        public readonly BoolProperty DiscountAttemptsShow = new BoolProperty();

        public readonly BoolProperty IsRegularOffer = new BoolProperty();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Set(IapProduct product)
        {
            // A null product is ignored and the item keeps its previous contents.
            if (product == null)
                return;

            _product = product;
            Amount.Set(product.GoldMoney);
            // PurchaseTier is shifted to a zero-based index, e.g. tier 1 becomes 0.
            Tier.Set(product.PurchaseTier - 1);
            if (!string.IsNullOrEmpty(product.Price))
                Price.Set(product.Price);
            else
                Price.Set(string.Format("{0} USD", product.Amount));

            // A gem bonus takes precedence over an economy value; with neither, the item is marked
            // as a regular offer and OfferValue is left unchanged.
            if (product.GoldMoneyBonus > 0)
            {
                IsRegularOffer.Set(false);
                OfferValue.Set("+" + Localizer.Instance.Localize("forms-bank-free", product.GoldMoneyBonus));
            }
            else if (product.Economy > 0)
            {
                IsRegularOffer.Set(false);
                OfferValue.Set("+" + Localizer.Instance.Localize("forms-bank-economy", product.Economy));
            }
            else
                IsRegularOffer.Set(true);

            // Popular wins over best offer when both flags are set.
            if (product.IsPopularOffer)
                OfferTitle.SetLocalizedValue("forms-bank-popular");
            else if (product.IsBestOffer)
                OfferTitle.SetLocalizedValue("forms-bank-bestOffer");
            else
                OfferTitle.Set(string.Empty);
        }

        public void Set(QuestDepositDiscount discount, int attempts)
        {
            if (discount == null)
                return;

            _discount = discount;
            // The store product is matched by id without regard to case.
            _product = AppModel.Payments.Products.FirstOrDefault(p => string.Compare(p.ProductId, _discount.ProductId, StringComparison.OrdinalIgnoreCase) == 0);

            // Prices are first taken from the discount's USD amounts and replaced below with
            // store-formatted prices when available.
            Amount.Set(_discount.GoldMoney);
            Price.Set(string.Format("{0} USD", _discount.AmountNew));
            OldPrice.Set(string.Format("{0} USD", _discount.AmountOld));

            // Attempts are shown only above one, e.g. 2 shows the counter and 1 hides it; a hidden
            // counter keeps its old text.
            DiscountAttemptsShow.Set(attempts > 1);
            if (attempts > 1)
                DiscountAttempts.Set(Localization.Format("form-wheelOfFortune-discountAttempts", attempts));

            if (_product == null)
            {
                Log.Error("Error. No such product on this discount(" + _discount.ProductId + ") in store!");
                // Without a store product the discount prices stay in USD and OnClickBuy does
                // nothing.
                return;
            }
            if (!string.IsNullOrEmpty(_product.Price))
            {
                Price.Set(_product.Price);
                // The old price comes from any product whose amount is within 1 of the discount's
                // old amount, e.g. 4.99 matches a product priced at 5.5.
                var product = AppModel.Payments.Products.FirstOrDefault(p => System.Math.Abs(p.Amount - _discount.AmountOld) < 1);
                if (product != null)
                    OldPrice.Set(product.Price);
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Every item is subscribed, but only while a gift discount exists is the countdown
            // recomputed.
            if (user.GlobalEvents.GiftDiscount == null) return;

            var leftTime = GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user);
            // Shows the remaining time, or empty text once no time is left.
            var newValue = (leftTime.HasValue && leftTime.Value.TotalSeconds > 0) ?
                DateFormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.ThreeValues) :
                string.Empty;
            
            SpecialOfferTime.Set(newValue);
        }

        public void OnClickBuy()
        {
            // Nothing happens when no product was set or found.
            if (_product == null) return;
            if (!AppModel.Payments.CanMakePurchases())
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"),
                DialogResult.Ok);
                return;
            }
            AppModel.Payments.PurchaseItem(_product);
        }
    }
}
