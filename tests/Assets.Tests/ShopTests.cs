#if WEB_IN_BUILD
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Model;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Serialization.Json2;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Forms.ChooseHeroForm;
using Assets.ViewModel.Base.Forms.Dragon;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Stormfall.Forms.Dragon;
using Assets.ViewModel.Base;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Views.Stormfall.Forms;
using Assets.Views.Base.Forms;
using Assets.Views.Base.Controls.MainScene.Buttons;
using Assets.Views.NGUI.Controls;
using Assets.ViewModel.Forms.Bank;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.ViewModel.Forms.Virality;
using Assets.ViewModel.Forms.VipStatus;
using Assets.Views.Base.Controls.MainScene;
using Assets.ViewModel.Popups;
using Assets.Views.Base.Popups;
using Assets.Views.Forms;
using Assets.Views.Popups;
using MissingGoldMoneyPopup = Assets.Views.Popups.MissingGoldMoneyPopup;
using VipLevelUpPopup = Assets.Views.Popups.VipLevelUpPopup;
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
            // The tutorial starts on the main scene's first frames and closes what is open then.
            WaitFor(() => AppViewModel.MainScene.TryGetContext() != null && AppViewModel.MainScene.TryGetContext().Wizard.Initialized, "the tutorial did not start");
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

        /// <summary>
        /// The top menu's bank lists the store's products and the pack; buying either ends at the
        /// store's refusal. While the stand-in runs a treasure hunt for the user, the program shows
        /// the treasure box in the bank's place (FormsHelper.IsBankCanBeShown).
        /// </summary>
        [Fact]
        public void BankListsTheStoreProductsAndTheStoreRefusesAPurchase()
        {
            double goldBefore = 0;
            var hunt = false;
            _start.OnMainThread(() =>
            {
                goldBefore = ClientGold();
                using (var user = AppModel.ReadUser())
                    hunt = user.GlobalEvents.Treasure != null && user.GlobalEvents.GiftDiscount == null;
                Object.FindObjectOfType<HeaderResourcesView>().Context.OnBank();
            });
            if (hunt)
            {
                WaitFor(() => Object.FindObjectOfType<TreasureBoxForm>()?.IsOpened == true, "the treasure box did not open in the bank's place");
            }
            else
            {
                BankContext bank = null;
                WaitFor(() => (bank = Object.FindObjectOfType<BankForm>()?.Context) != null && bank.BankItems.Count == 3, "the bank did not open");
                _start.OnMainThread(() => Assert.True(bank.ShowAggressivePack.Value));
                AssertStoreRefuses(() => bank.BankItems.First().OnClickBuy());
            }

            _start.OnMainThread(() => Object.FindObjectOfType<AggressivePackButtonView>().Context.OnClick());
            AggressivePackFormContext pack = null;
            WaitFor(() => (pack = Object.FindObjectOfType<AggressivePackItemsForm>()?.Context) != null && pack.AggressivePack.Price.Value != null, "the pack did not open");
            AssertStoreRefuses(() => pack.AggressivePack.OnGetPack());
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

        /// <summary>
        /// Taps the user's building of the type, as the sector does.
        /// </summary>
        private void OpenBuilding(int typeId)
        {
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                {
                    var building = user.Sector.GetActiveBuildings().First(b => b.TypeId == typeId);
                    AppViewModel.Forms.OpenBuilding(new UserRef<SceneObject>(user, building));
                }
            });
        }

        [Fact]
        public void DragonOpensAndRefreshesItsMonster()
        {
            DragonInfoContext form = null;
            OpenBuilding(1000);
            WaitFor(() => (form = Object.FindObjectOfType<DragonInfoForm>()?.Context) != null, "the dragon did not open");
            var served = _start.Server.Methods.UserGameData;
            var monster = served.DragonData.MonsterId;
            DragonBattleContext battle = null;
            _start.OnMainThread(() =>
            {
                form.Tabs.SelectTab((int)DragonInfoContext.Tab.Battle);
                battle = (DragonBattleContext)form.Tabs[(int)DragonInfoContext.Tab.Battle];
                for (var i = 0; i < 3; i++)
                    battle.OnHit();
            });
            WaitFor(() => battle.IsKilled.Value, "the monster was not killed");
            _start.OnMainThread(() =>
            {
                // A hit at the dead monster lands nowhere.
                var points = battle.Points.Value;
                battle.OnHit();
                using (var user = AppModel.ReadUser())
                    Assert.Equal(points, (int)user.Dragon.Points);
                battle.OnGetReward();
            });
            WaitFor(() => served.DragonData.MonsterId == monster + 1, "the server did not bring the next monster");
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                    Assert.Equal(monster + 1, user.Dragon.MonsterId);
                AppViewModel.Forms.CloseSync();
            });
        }

        [Fact]
        public void GemIsSetIntoASlotAndTakenOut()
        {
            GemsFormContext form = null;
            OpenBuilding(151);
            WaitFor(() => (form = Object.FindObjectOfType<GemsForm>()?.Context) != null && form.Storage.CollectionGemsItems.Count > 0
                && !form.Slots[0].SlotLocked.Value, "the gem workshop did not open");
            var gems = _start.Server.Methods.UserGameData.GemData;
            var stored = gems.Gems.Count;
            _start.OnMainThread(() => form.Storage.CollectionGemsItems.First().OnClick());
            WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.ActivateGemPopup, "no activation popup");
            _start.OnMainThread(() => Object.FindObjectOfType<ActivateGemPopup>().Context.OnButtonClick());
            WaitFor(() => gems.ActiveGems.Count == 1 && form.Slots[0].GemInserted.Value, "the gem was not set");
            Assert.Equal(stored - 1, gems.Gems.Count);

            // A second gem of the same kind is refused by the program's own check.
            _start.OnMainThread(() => form.Storage.CollectionGemsItems.First().OnClick());
            WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.ActivateGemPopup, "no activation popup");
            _start.OnMainThread(() => Object.FindObjectOfType<ActivateGemPopup>().Context.OnButtonClick());
            WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the second gem was not refused");
            _start.OnMainThread(() =>
            {
                Object.FindObjectOfType<AlertPopup>().Context.FirstButtonClickCallback();
                using (var user = AppModel.ReadUser())
                    Assert.Single(user.Gem.ActiveGems);
            });
            Assert.Single(gems.ActiveGems);

            // The slot's tap (its binding reaches the protected handler) offers the free extraction.
            _start.OnMainThread(() => typeof(GemSlotContext).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form.Slots[0], null));
            WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.ExtractGemPopup, "no extraction popup");
            _start.OnMainThread(() => Object.FindObjectOfType<ExtractGemPopup>().Context.ExtractorsList.Last().Click());
            WaitFor(() => gems.ActiveGems.Count == 0 && gems.Gems.Count == stored, "the gem was not taken out");
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                    Assert.Equal(stored, user.Gem.Gems.Count);
                AppViewModel.Forms.CloseSync();
            });
        }

        [Fact]
        public void ViralityRewardIsClaimedAndFacebookGiftsNeedASignIn()
        {
            ViralityContext form = null;
            OpenBuilding(850);
            WaitFor(() => (form = Object.FindObjectOfType<ViralityForm>()?.Context) != null, "the logistics center did not open");

            // The gifts go through Facebook, where nobody is signed in.
            _start.OnMainThread(() => form.TabIndex.Set((int)Tab.Gifts));
            WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "no 'not logged in'");
            _start.OnMainThread(() =>
            {
                var alert = Object.FindObjectOfType<AlertPopup>().Context;
                Assert.Equal(Localizer.Instance.Localize("common-facebook-notLoggedIn"), alert.Message.Value);
                alert.FirstButtonClickCallback();
            });
            WaitFor(() => form.TabIndex.Value == (int)Tab.ViralityInfo && form.ViralityInfoTab.FirstInfoBlock.CanGetReward.Value, "no reward to claim");

            var served = _start.Server.Methods.UserGameData;
            var goldBefore = served.Account.Resources.GoldMoney;
            double clientGold = 0;
            _start.OnMainThread(() =>
            {
                clientGold = ClientGold();
                form.ViralityInfoTab.FirstInfoBlock.OnGetRewardClick();
            });
            WaitFor(() => served.Account.Resources.GoldMoney == goldBefore + 50, "the server gave no reward");
            WaitFor(() => ClientGold() == clientGold + 50 && !form.ViralityInfoTab.FirstInfoBlock.CanGetReward.Value, "the reward did not reach the client");
            _start.OnMainThread(() => AppViewModel.Forms.CloseSync());
        }

        private BlackMarketContext OpenBlackMarket()
        {
            BlackMarketContext market = null;
            _start.OnMainThread(() => Object.FindObjectOfType<BottomMenuView>().Context.OnShowBlackMarketClick());
            WaitFor(() => (market = Object.FindObjectOfType<BlackMarketForm>()?.Context) != null && market.Items.MoneyKitCollection.Count > 0, "the black market did not open");
            return market;
        }

        /// <summary>
        /// Confirms the open purchase confirmation, as its OK button does.
        /// </summary>
        private void ConfirmPurchase()
        {
            WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.PurchaseConfirmationPopup, "no purchase confirmation");
            _start.OnMainThread(() => Object.FindObjectOfType<PurchaseConfirmationPopup>().Context.OnClick());
        }

        [Fact]
        public void BlackMarketKitIsBoughtWithGoldAndUsedAndMissingGoldOffersTheBank()
        {
            var market = OpenBlackMarket();
            var served = _start.Server.Methods.UserGameData;
            BlackMarketItemContext kit = null, dear = null;
            double gold = 0, money = 0;
            _start.OnMainThread(() =>
            {
                kit = market.Items.MoneyKitCollection.First(k => k.Id == 2080);
                dear = market.Items.MoneyKitCollection.First(k => k.Id == 2099);
                gold = ClientGold();
                using (var user = AppModel.ReadUser())
                    money = user.Resources.Raw.Money;
                dear.OnBuyButtonClick();
            });
            // More gold than the user holds: the mini bank offers the bank for the missing gold.
            WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.MissingGoldMoneyPopup, "no mini bank for the missing gold");
            _start.OnMainThread(() =>
            {
                var missing = Object.FindObjectOfType<MissingGoldMoneyPopup>().Context;
                Assert.Equal(5000 - gold, missing.MissingResources.Resources.GoldMoney);
                Assert.Equal(Localizer.Instance.Localize("forms-common-buttonToBank"), missing.ButtonText.Value);
                missing.ClosePopup();
                kit.OnBuyButtonClick();
            });
            ConfirmPurchase();
            WaitFor(() => served.BlackMarketData.BlackMarketItems.Any(i => (int)i.Id == 2080), "the server did not sell the kit");
            Assert.Equal(gold - 20, served.Account.Resources.GoldMoney);
            // The kits' list is made anew on each refresh.
            WaitFor(() => (kit = market.Items.MoneyKitCollection.First(k => k.Id == 2080)).IsBought.Value, "the kit is not shown as bought");
            _start.OnMainThread(() =>
            {
                Assert.Equal(gold - 20, ClientGold());
                kit.OnUseItem();
            });
            WaitFor(() => served.BlackMarketData.BlackMarketItems.All(i => (int)i.Id != 2080), "the server did not use the kit");
            Assert.Equal(money + 300, served.Account.Resources.Money, 0);
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(0, user.BlackMarket.GetItemsCount(2080));
                    Assert.Equal(money + 300, user.Resources.Raw.Money, 0);
                }
                AppViewModel.Forms.CloseSync();
            });
        }

        /// <summary>
        /// The top menu's VIP opens the status; activating it leads to the black market, where VIP
        /// points are bought into the user's items; used from there (the black market's own items),
        /// they raise the VIP level, which starts the VIP state. The my-items button then opens the
        /// user's items. An activator can't be bought while the state runs.
        /// </summary>
        [Fact]
        public void VipIsActivatedWithPointsUsedFromTheUsersItems()
        {
            VipStatusContext status = null;
            _start.OnMainThread(() => Object.FindObjectOfType<VipNavigationView>().Context.OnVipButtonClick());
            WaitFor(() => (status = Object.FindObjectOfType<VipStatusForm>()?.Context) != null && status.VipInfoControl.Enabled, "the VIP status did not open");
            _start.OnMainThread(() => status.VipInfoControl.ActivateStatusHandler());
            BlackMarketContext market = null;
            WaitFor(() => (market = Object.FindObjectOfType<BlackMarketForm>()?.Context) != null && market.Items.VipPoints.Count > 0, "the black market offers no VIP points");
            var served = _start.Server.Methods.UserGameData;
            double gold = served.Account.Resources.GoldMoney;
            _start.OnMainThread(() => market.Items.VipPoints.First().OnBuyButtonClick());
            ConfirmPurchase();
            WaitFor(() => served.BlackMarketData.BlackMarketItems.Any(i => (int)i.Id == 601), "the server did not sell the points");
            Assert.Equal(gold - 10, served.Account.Resources.GoldMoney);

            _start.OnMainThread(() => market.TabIndex.Set((int)BlackMarketContext.Tab.OwnItems));
            WaitFor(() => market.OwnItems.VipPointsCollection.Count == 1, "the points are not among the user's items");
            _start.OnMainThread(() => market.OwnItems.VipPointsCollection.First().OnUseItem());
            WaitFor(() => served.VipData.ActiveState != null, "the server did not start the VIP state");
            Assert.Equal(1, served.VipData.VipLevel);
            WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.VipLevelUpPopup, "the new VIP level was not shown");
            _start.OnMainThread(() =>
            {
                Object.FindObjectOfType<VipLevelUpPopup>().Context.ClosePopup();
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(1, user.Vip.VipLevel);
                    Assert.NotNull(user.Vip.ActiveState);
                }
                market.TabIndex.Set((int)BlackMarketContext.Tab.Items);
            });
            WaitFor(() => market.Items.VipActivators.Count > 0, "no activators at the first VIP level");
            _start.OnMainThread(() => market.Items.VipActivators.First().OnBuyButtonClick());
            WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "an activator was offered while VIP runs");
            _start.OnMainThread(() =>
            {
                var alert = Object.FindObjectOfType<AlertPopup>().Context;
                Assert.Equal(Localizer.Instance.Localize("forms-blackMarket-buyVipActivator-message-activationInProgress"), alert.Message.Value);
                alert.FirstButtonClickCallback();
                AppViewModel.Forms.CloseSync();
                Object.FindObjectOfType<MyItemsButtonView>().Context.OnClick();
            });
            WaitFor(() => Object.FindObjectOfType<StormfallMyItemsForm>()?.IsOpened == true, "my items did not open");
            _start.OnMainThread(() => AppViewModel.Forms.CloseSync());
        }

        /// <summary>
        /// An offer not yet read, opened as the offers button opens it, is marked read on the server
        /// and on the client, so that it no longer opens by itself.
        /// </summary>
        [Fact]
        public void OfferShownIsMarkedRead()
        {
            var served = _start.Server.Methods.UserGameData;
            var before = served.TriggerData;
            UserTriggerData clientBefore = null;
            var offer = new UserTriggerPromotion { PromotionId = 7, TriggerPackId = 100, State = TriggerPromotionStateId.Init, ValidTill = DateTime.UtcNow.AddHours(1) };
            served.TriggerData = new UserTriggerData { TriggerPromotions = new List<UserTriggerPromotion> { offer } };
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.EditUser())
                {
                    clientBefore = user.RawGameData.TriggerData;
                    user.RawGameData.TriggerData = Json2.DeserializeStr<UserTriggerData>(Json2.SerializeStr(served.TriggerData));
                }
                using (var user = AppModel.ReadUser())
                    AppViewModel.Popups.Open(PopupType.OfferPopup, user.Triggers.GetActivePromotion());
            });
            WaitFor(() => offer.State == TriggerPromotionStateId.IsRead, "the server did not mark the offer read");
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.EditUser())
                {
                    Assert.Equal(TriggerPromotionStateId.IsRead, user.RawGameData.TriggerData.TriggerPromotions[0].State);
                    user.RawGameData.TriggerData = clientBefore;
                }
                AppViewModel.Popups.CloseAllPopups();
            });
            served.TriggerData = before;
        }
    }
}
#endif
