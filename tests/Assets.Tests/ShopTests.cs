#if WEB_IN_BUILD
using System;
using System.Linq;
using System.Threading;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Forms.ChooseHeroForm;
using Assets.Views.Base.Forms;
using Assets.ViewModel.Forms.Bank;
using Assets.ViewModel.Popups;
using Assets.Views.Base.Popups;
using Assets.Views.Forms;
using Assets.Views.Popups;
using Xunit;
using AppViewModel = Assets.ViewModel.AppViewModel;
using Object = UnityEngine.Object;

namespace Assets.Tests
{
    [Collection("Start")]
    public class ShopTests
    {
        private readonly StartFixture _start;

        public ShopTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// Polls on the player's main thread until the condition holds.
        /// </summary>
        private void WaitFor(Func<bool> condition, string what)
        {
            var done = false;
            for (var i = 0; i < 200 && !done; i++)
            {
                _start.OnMainThread(() => done = condition());
                if (!done)
                    Thread.Sleep(TimeSpan.FromMilliseconds(50));
            }
            Assert.True(done, what);
        }

        private double ClientGold()
        {
            using (var user = AppModel.ReadUser())
                return user.Resources.Raw.GoldMoney;
        }

        /// <summary>
        /// The buy ends at the store's refusal, told with the program's message.
        /// </summary>
        private void AssertStoreRefuses(Action buy)
        {
            _start.OnMainThread(buy);
            WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "no refusal");
            _start.OnMainThread(() =>
            {
                var alert = Object.FindObjectOfType<AlertPopup>().Context;
                Assert.Equal(Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"), alert.Message.Value);
                alert.FirstButtonClickCallback();
            });
            WaitFor(() => AppViewModel.Alerts.OpenedPopupType == null, "the refusal stayed open");
        }

        [Fact]
        public void BankListsTheStoreProductsAndTheStoreRefusesAPurchase()
        {
            double goldBefore = 0;
            _start.OnMainThread(() =>
            {
                goldBefore = ClientGold();
                new HeaderResourcesContext().OnBank();
            });
            BankContext bank = null;
            WaitFor(() => (bank = Object.FindObjectOfType<BankForm>()?.Context) != null && bank.BankItems.Count > 0, "the bank did not open");
            _start.OnMainThread(() => Assert.True(bank.ShowAggressivePack.Value));
            AssertStoreRefuses(() => bank.BankItems.First().OnClickBuy());

            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.AggressivePacksForm));
            AggressivePacksFormContext packs = null;
            WaitFor(() => (packs = Object.FindObjectOfType<AggressivePacksForm>()?.Context) != null && packs.Items.Count == 1, "the packs did not open");
            AssertStoreRefuses(() => packs.Items.First().OnGetPack());
            _start.OnMainThread(() =>
            {
                Assert.Equal(goldBefore, ClientGold());
                AppViewModel.Forms.CloseSync();
            });
            Assert.Equal(goldBefore, _start.Server.Methods.UserGameData.Account.Resources.GoldMoney);
        }

        [Fact]
        public void HeroIsChosenWithTheBoughtChangeItem()
        {
            ChooseCharacterFormContext form = null;
            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.ChooseCharacterForm));
            WaitFor(() => (form = Object.FindObjectOfType<ChooseCharacterForm>()?.Context) != null && form.Characters.Count == 3, "the hero chooser did not open");
            int before = 0;
            double goldBefore = 0;
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                    before = user.Character.CharacterTypeId;
                goldBefore = ClientGold();
                form.OnUseItem();
            });
            WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "choosing the same hero was not refused");
            _start.OnMainThread(() => Object.FindObjectOfType<AlertPopup>().Context.FirstButtonClickCallback());
            var chosen = 0;
            _start.OnMainThread(() =>
            {
                var other = form.Characters.First(c => c.Id != before);
                chosen = other.Id;
                other.OnSelect();
                form.OnBuyAndUseItem();
            });
            WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.PurchaseConfirmationPopup, "no purchase confirmation");
            _start.OnMainThread(() => Object.FindObjectOfType<PurchaseConfirmationPopup>().Context.OnClick());
            var served = _start.Server.Methods.UserGameData;
            WaitFor(() => served.CharacterData.TypeId == chosen, "the server did not change the hero");
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                    Assert.Equal(chosen, user.Character.CharacterTypeId);
                Assert.Equal(goldBefore - 100, ClientGold());
                AppViewModel.Forms.CloseSync();
            });
            Assert.Equal(goldBefore - 100, served.Account.Resources.GoldMoney);
        }
    }
}
#endif
