/*
 * Shows one pack offer tied to a quest: the quest name, its reward items, price, gem amounts,
 * bonus percent and a countdown to the quest deadline. A caller first passes the user and quest
 * state to Set; Refresh then reads the quest, finds the OS-specific discount and the matching
 * store product, and fills the properties. The countdown is updated separately in
 * RefreshOnNormalized from the stored deadline, and OnGetPack buys the product found by the last
 * refresh. A static helper supplies a random colour index chosen once per run and an icon index
 * per quest prototype id.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Payments;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Popups;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.Bank
{
    public class AggressivePackContext : RefreshableContext
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds the quest state bound to a user; empty until Set is called.
        /// </summary>
        private UserRef<QuestState> _state;
        private DateTime? _deadLine;
        /// <summary>
        /// Stays null when no discount or matching product is found, which makes OnGetPack do
        /// nothing.
        /// </summary>
        private IapProduct _currentProduct;
        private bool _switchItemValues;

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty ExtraPercents = new StringProperty();
        public readonly StringProperty Price = new StringProperty();
        public readonly StringProperty SipphireAmount = new StringProperty();
        public readonly StringProperty ExtraSipphireAmount = new StringProperty();
        public readonly IntProperty PackIndex = new IntProperty();
        public readonly IntProperty RandomHsvIndex = new IntProperty();
        public readonly BoolProperty ShowExtraAmount = new BoolProperty();

        public readonly Collection<Controls.TrophyItemContext> Items = new Collection<Controls.TrophyItemContext>();

        /// <summary>
        /// Only stores its arguments; the properties are filled on the next Refresh.
        /// </summary>
        public void Set(UserReadContext user, QuestState state, bool switchTrophyItemValues)
        {
            _state = new UserRef<QuestState>(user, state);
            _switchItemValues = switchTrophyItemValues;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Without a prior Set there is nothing to show, and all properties keep their values.
            if (_state.IsNull) return;
            var state = _state.Get(user);
            var quest = user.Quests[state.QuestId];
            var reward = user.Quests.GetBonuses(quest, state);
            _deadLine = state.TimeDeadline;

            Title.Set(quest.Name);
            // The last argument is true only when every worker is available, e.g. 3 of 3.
            Items.Set(QuestRewardHelper.CreateTrophyItemContextList(reward, false, _switchItemValues,
                user.Workers.AvailableCount == user.Workers.MaxCount));

            var discount = AppModel.Payments.GetDiscountPackByOs(quest.DepositDiscounts);
            // With no discount for this OS the title and items are shown, but price and amounts
            // keep earlier values.
            if (discount == null) return;
            _currentProduct = AppModel.Payments.Products.FirstOrDefault(p => p.ProductId.Equals(discount.ProductId));

            if (_currentProduct == null)
            {
                Log.ErrorFormat("There is no bank product with id: {0}", discount.ProductId);
                return;
            }

            RandomHsvIndex.Set(AggressivePackHelper.ColorIndex);
            // Throws for a prototype id the helper does not list, ending this refresh after the
            // price-independent parts were set.
            PackIndex.Set(AggressivePackHelper.GetAggressivePackIconIndex(state.PrototypeId));
            // Falls back to the raw amount with a USD suffix when the store gives no formatted
            // price, e.g. 4.99 gives "4.99 USD".
            Price.Set(!string.IsNullOrEmpty(_currentProduct.Price)
                ? _currentProduct.Price
                : string.Format("{0} USD", _currentProduct.Amount));

            // The four listed prototype ids show the store product's gem amount plus its bonus
            // marked as free; any other id shows the discount's amount and no extra line.
            switch (state.PrototypeId)
            {
                case 61511:
                case 61512:
                case 61515:
                case 61516:
                    SipphireAmount.Set(_currentProduct.GoldMoney);
                    ExtraSipphireAmount.Set(_currentProduct.GoldMoneyBonus + " " +
                                            Localizer.Instance.Localize("forms-bank-freeSmall"));
                    break;
                default:
                    SipphireAmount.Set(discount.GoldMoney);
                    ExtraSipphireAmount.Set(string.Empty);
                    break;
            }

            // The extra line is shown only when the switch above filled it.
            ShowExtraAmount.Set(!string.IsNullOrEmpty(ExtraSipphireAmount.Value));
            ExtraPercents.Set(
                string.Format(Localizer.Instance.Localize("forms-bankForm-aggressivePackExtraPercents"),
                    quest.BonusPercents));
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Uses the deadline saved by the last Refresh; nothing is shown before one ran.
            if (!_deadLine.HasValue) return;
            var time = _deadLine.Value - AppModel.ServerTime.UtcNow;
            // Once the deadline has passed the text is left as it was, not cleared.
            if (time.TotalSeconds < 0) return;
            Time.Set(DateFormatHelper.GetDateTimeString(time, DateFormatModes.Full));
        }

        public void OnGetPack()
        {
            if (_currentProduct == null)
                return;
            if (!AppModel.Payments.CanMakePurchases())
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"),
                    DialogResult.Ok);
                return;
            }
            AppModel.Payments.PurchaseItem(_currentProduct);
        }

        public void OnShowMore()
        {
            AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State {ShowBackButton = true});
        }
    }

    public static class AggressivePackHelper
    {
        /// <summary>
        /// Picked once in the static constructor and shared by every pack for the rest of the run.
        /// </summary>
        private static readonly int _colorIndex;

        static AggressivePackHelper()
        {
            // Next's upper bound is exclusive, so the index is 0 to 3.
            _colorIndex = new Random().Next(0, 4);
        }

        public static int ColorIndex
        {
            get { return _colorIndex; }
        }

        /// <summary>
        /// Maps each listed quest prototype id to icon 0 or 1 and throws ArgumentException for any
        /// other id.
        /// </summary>
        public static int GetAggressivePackIconIndex(int id)
        {
            switch (id)
            {
                case 61500:
                    return 0;
                case 61501:
                    return 1;
                case 61502:
                    return 0;
                case 61503:
                    return 1;
                case 61504:
                    return 0;
                case 61505:
                    return 1;
                case 61507:
                    return 0;
                case 61508:
                    return 1;
                case 61511:
                    return 0;
                case 61512:
                case 61515:
                case 61516:
                    return 1;
                default:
                    throw new ArgumentException("Wrong FirstDepositeQuestId");
            }
        }
    }
}
