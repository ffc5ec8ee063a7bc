#if WEB_IN_BUILD
using System;
using System.Linq;
using System.Reflection;
using Assets.Model;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Forms.ChooseHeroForm;
using Assets.ViewModel.Base.Forms.Dragon;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Stormfall.Forms.Dragon;
using Assets.Model.Gameplay;
using Assets.Views.Stormfall.Forms;
using Assets.Views.Base.Forms;
using Assets.Views.Base.Controls.MainScene.Buttons;
using Assets.Views.NGUI.Controls;
using Assets.ViewModel.Forms.Bank;
using Assets.ViewModel.Forms.TreasureBox;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Common.Errors;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingShop;
using Assets.ViewModel.Forms.ScientificCenter;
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
using static Assets.Tests.StartFixture;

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
            _start.WaitForMainScene();
        }

        private static double ClientGold()
        {
            return User(u => u.Resources.Raw.GoldMoney);
        }

        /// <summary>
        /// The buy ends at the store's refusal, told with the program's message.
        /// </summary>
        private void AssertStoreRefuses(Action buy)
        {
            _start.OnMainThread(buy);
            _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "the store's refusal");
            _start.OnMainThread(() =>
            {
                var alert = Opened<AlertPopup>().Context;
                Assert.Equal(Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"), alert.Message.Value);
                alert.FirstButtonClickCallback();
            });
            _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == null, "the refusal to close");
        }

        /// <summary>
        /// J24 and J27: while the stand-in's treasure hunt runs, the bank button opens the treasure box
        /// in the bank's place (FormsHelper.IsBankCanBeShown); a ball is played: the prize lands on
        /// both sides and the hunt is over for the user; a second play is refused. Then the bank lists
        /// the store's products and the pack; buying either ends at the store's refusal.
        /// </summary>
        [Fact]
        public void TreasureBoxIsPlayedOnceThenTheBankListsTheStoreProductsAndTheStoreRefusesAPurchase()
        {
            Func<bool> hunt = () => Opened<TopMenuView>().Context.QuestsInfo.ShowTreasureBox.Value;
            _start.WaitFor(hunt, "the treasure hunt");
            double goldBefore = _start.OnMainThread(ClientGold);
            double servedGold = _start.Served.Account.Resources.GoldMoney;
            _start.OnMainThread(() => Opened<HeaderResourcesView>().Context.OnBank());
            var box = _start.Form<TreasureBoxContext>(FormType.TreasureBoxForm);
            _start.OnMainThread(() => box.MagicBalls[1].OnMagicBallClickHandler());
            _start.WaitFor(() => !hunt(), "the hunt over");
            goldBefore += 25;
            Assert.Equal(goldBefore, _start.OnMainThread(ClientGold), 3);
            Assert.Equal(servedGold + 25, _start.Served.Account.Resources.GoldMoney, 3);
            Assert.Equal(ErrorCode.Treasure_InvalidBoxRequest, _start.Refused(error => () => new OpenTreasureBoxCmd(1, 300004).IfError(error).Execute()));
            _start.OnMainThread(() => AppViewModel.Forms.CloseSync());

            _start.OnMainThread(() => Opened<HeaderResourcesView>().Context.OnBank());
            BankContext bank = null;
            _start.WaitFor(() => (bank = Opened<BankForm>()?.Context) != null && bank.BankItems.Count == 3, "the bank");
            _start.OnMainThread(() => Assert.True(bank.ShowAggressivePack.Value));
            AssertStoreRefuses(() => bank.BankItems.First().OnClickBuy());

            _start.OnMainThread(() => Opened<AggressivePackButtonView>().Context.OnClick());
            AggressivePackFormContext pack = null;
            _start.WaitFor(() => (pack = Opened<AggressivePackItemsForm>()?.Context) != null && pack.AggressivePack.Price.Value != null, "the pack");
            AssertStoreRefuses(() => pack.AggressivePack.OnGetPack());
            _start.OnMainThread(() =>
            {
                Assert.Equal(goldBefore, ClientGold());
                AppViewModel.Forms.CloseSync();
            });
            Assert.Equal(goldBefore, _start.Served.Account.Resources.GoldMoney);
        }

        [Fact]
        public void HeroIsChosenWithTheBoughtChangeItem()
        {
            ChooseCharacterFormContext form = null;
            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.ChooseCharacterForm));
            _start.WaitFor(() => (form = Opened<ChooseCharacterForm>()?.Context) != null && form.Characters.Count == 3, "the hero chooser");
            int before = 0;
            double goldBefore = 0;
            _start.OnMainThread(() =>
            {
                before = User(u => u.Character.CharacterTypeId);
                goldBefore = ClientGold();
                form.OnUseItem();
            });
            _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "the refusal of the same hero");
            _start.OnMainThread(() => Opened<AlertPopup>().Context.FirstButtonClickCallback());
            var chosen = 0;
            _start.OnMainThread(() =>
            {
                var other = form.Characters.First(c => c.Id != before);
                chosen = other.Id;
                other.OnSelect();
                form.OnBuyAndUseItem();
            });
            ConfirmPurchase();
            var served = _start.Served;
            _start.WaitFor(() => served.CharacterData.TypeId == chosen, "the hero changed on the server");
            _start.OnMainThread(() =>
            {
                Assert.Equal(chosen, User(u => u.Character.CharacterTypeId));
                Assert.Equal(goldBefore - 100, ClientGold());
                AppViewModel.Forms.CloseSync();
            });
            Assert.Equal(goldBefore - 100, served.Account.Resources.GoldMoney);
        }

        [Fact]
        public void DragonOpensAndRefreshesItsMonster()
        {
            DragonInfoContext form = null;
            _start.OpenBuilding(1000);
            _start.WaitFor(() => (form = Opened<DragonInfoForm>()?.Context) != null, "the dragon");
            var served = _start.Served;
            var monster = served.DragonData.MonsterId;
            DragonBattleContext battle = null;
            _start.OnMainThread(() =>
            {
                form.Tabs.SelectTab((int)DragonInfoContext.Tab.Battle);
                battle = (DragonBattleContext)form.Tabs[(int)DragonInfoContext.Tab.Battle];
                for (var i = 0; i < 3; i++)
                    battle.OnHit();
            });
            _start.WaitFor(() => battle.IsKilled.Value, "the monster killed");
            _start.OnMainThread(() =>
            {
                // A hit at the dead monster lands nowhere.
                var points = battle.Points.Value;
                battle.OnHit();
                Assert.Equal(points, (int)User(u => u.Dragon.Points));
                battle.OnGetReward();
            });
            _start.WaitFor(() => served.DragonData.MonsterId == monster + 1, "the next monster from the server");
            Assert.Equal(monster + 1, _start.ReadUser(u => u.Dragon.MonsterId));
            _start.OnMainThread(() => AppViewModel.Forms.CloseSync());
        }

        [Fact]
        public void GemIsSetIntoASlotAndTakenOut()
        {
            GemsFormContext form = null;
            _start.OpenBuilding(151);
            _start.WaitFor(() => (form = Opened<GemsForm>()?.Context) != null && form.Storage.CollectionGemsItems.Count > 0
                && !form.Slots[0].SlotLocked.Value, "the gem workshop");
            var gems = _start.Served.GemData;
            var stored = gems.Gems.Count;
            _start.OnMainThread(() => form.Storage.CollectionGemsItems.First().OnClick());
            _start.WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.ActivateGemPopup, "the activation popup");
            _start.OnMainThread(() => Opened<ActivateGemPopup>().Context.OnButtonClick());
            _start.WaitFor(() => gems.ActiveGems.Count == 1 && form.Slots[0].GemInserted.Value, "the gem set");
            Assert.Equal(stored - 1, gems.Gems.Count);

            // A second gem of the same kind is refused by the program's own check.
            _start.OnMainThread(() => form.Storage.CollectionGemsItems.First().OnClick());
            _start.WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.ActivateGemPopup, "the activation popup");
            _start.OnMainThread(() => Opened<ActivateGemPopup>().Context.OnButtonClick());
            _start.WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the refusal of the second gem");
            _start.OnMainThread(() =>
            {
                Opened<AlertPopup>().Context.FirstButtonClickCallback();
                Assert.Single(User(u => u.Gem.ActiveGems));
            });
            Assert.Single(gems.ActiveGems);

            // The slot's tap (its binding reaches the protected handler) offers the free extraction.
            _start.OnMainThread(() => typeof(GemSlotContext).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form.Slots[0], null));
            _start.WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.ExtractGemPopup, "the extraction popup");
            _start.OnMainThread(() => Opened<ExtractGemPopup>().Context.ExtractorsList.Last().Click());
            _start.WaitFor(() => gems.ActiveGems.Count == 0 && gems.Gems.Count == stored, "the gem taken out");
            Assert.Equal(stored, _start.ReadUser(u => u.Gem.Gems.Count));
            _start.OnMainThread(() => AppViewModel.Forms.CloseSync());
        }

        [Fact]
        public void ViralityRewardIsClaimedAndFacebookGiftsNeedASignIn()
        {
            ViralityContext form = null;
            _start.OpenBuilding(850);
            _start.WaitFor(() => (form = Opened<ViralityForm>()?.Context) != null, "the logistics center");

            // The gifts go through Facebook, where nobody is signed in.
            _start.OnMainThread(() => form.TabIndex.Set((int)Tab.Gifts));
            _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "the 'not logged in' message");
            _start.OnMainThread(() =>
            {
                var alert = Opened<AlertPopup>().Context;
                Assert.Equal(Localizer.Instance.Localize("common-facebook-notLoggedIn"), alert.Message.Value);
                alert.FirstButtonClickCallback();
            });
            _start.WaitFor(() => form.TabIndex.Value == (int)Tab.ViralityInfo && form.ViralityInfoTab.FirstInfoBlock.CanGetReward.Value, "the reward to claim");

            var served = _start.Served;
            var goldBefore = served.Account.Resources.GoldMoney;
            double clientGold = 0;
            _start.OnMainThread(() =>
            {
                clientGold = ClientGold();
                form.ViralityInfoTab.FirstInfoBlock.OnGetRewardClick();
            });
            _start.WaitFor(() => served.Account.Resources.GoldMoney == goldBefore + 50, "the reward on the server");
            _start.WaitFor(() => ClientGold() == clientGold + 50 && !form.ViralityInfoTab.FirstInfoBlock.CanGetReward.Value, "the reward on the client");
            _start.OnMainThread(() => AppViewModel.Forms.CloseSync());
        }

        /// <summary>
        /// Each opening of the logistics center shows a level's gold prize as the static data gives it.
        /// </summary>
        [Fact]
        public void ViralityRewardShowsTheSameGoldAtEachOpening()
        {
            object shown = null;
            Func<string> open = () =>
            {
                ViralityContext form = null;
                string gold = null;
                _start.OpenBuilding(850);
                _start.WaitFor(() => (form = Opened<ViralityForm>()?.Context) != null, "the logistics center");
                _start.OnMainThread(() => form.TabIndex.Set((int)Tab.ViralityInfo));
                _start.WaitFor(() =>
                {
                    var item = form.ViralityInfoTab.SecondInfoBlock.Reward.FirstOrDefault(r => r.ResourceType.Value == (int)Assets.Model.Gameplay.Common.ResourceTypeId.GoldMoney);
                    if (item == null || ReferenceEquals(item, shown))
                        return false;
                    shown = item;
                    gold = item.Value.Value;
                    return true;
                }, "the level's gold prize");
                _start.OnMainThread(() => AppViewModel.Forms.CloseSync());
                return gold;
            };
            Assert.Equal(open(), open());
        }

        private BlackMarketContext OpenBlackMarket()
        {
            BlackMarketContext market = null;
            _start.OnMainThread(() => Opened<BottomMenuView>().Context.OnShowBlackMarketClick());
            _start.WaitFor(() => (market = Opened<BlackMarketForm>()?.Context) != null && market.Items.MoneyKitCollection.Count > 0, "the black market");
            return market;
        }

        /// <summary>
        /// The later version's openers hand the black market a category: a running upgrade's boost
        /// form → buy boosts opens it on the construction sub-tab's boosts (the upgrade is then
        /// cancelled); a technology dearer than the warehouse holds → its mini-bank's button opens
        /// it on the resource sub-tab's credit kits.
        /// </summary>
        [Fact]
        public void BoostFormAndMiniBankOpenTheBlackMarketOnTheirItems()
        {
            Func<BlackMarketItemsContext.Tab, bool> openedOn = tab => Form<BlackMarketContext>() is BlackMarketContext market
                && market.TabIndex.Value == (int)BlackMarketContext.Tab.Items && market.Items.TabIndex.Value == (int)tab;
            _start.SkipTutorial();
            _start.OpenBuilding(104);
            var shaft = _start.Form<BuildingInfoContext>(FormType.BuildingInfoForm).BuildingInfo.UpgradeObject;
            _start.WaitFor(() => shaft.ActionButtonVisibility.Value, "the upgrade button");
            _start.OnMainThread(shaft.OnActionClick);
            _start.WaitFor(() => User(u => u.Sector.GetBuildingByType(104).ConstructionInfo.IsInProgress), "the upgrade");
            _start.OnMainThread(shaft.OnBoostClick);
            _start.OnMainThread(_start.Form<BoostContext>(FormType.BoostForm).OnBuyBoosts);
            _start.WaitFor(() => openedOn(BlackMarketItemsContext.Tab.Contruction) && Form<BlackMarketContext>().Items.ConstructionItemsCollection.Count > 0, "the black market's boosts");
            _start.CloseAll();
            _start.OpenBuilding(104);
            _start.OnMainThread(_start.Form<BuildingInfoContext>(FormType.BuildingInfoForm).BuildingInfo.UpgradeObject.OnCancelClick);
            _start.WaitFor(() => _start.Served.Sector.SectorScene.SceneObjects.Single(o => o.TypeId == 104).ConstructionInfo.ConstructionFinishTime == null, "the upgrade cancelled");
            _start.CloseAll();

            _start.OpenBuilding(127);
            var centre = _start.Form<ScientificCenterContext>(FormType.ScientificCenterForm);
            _start.WaitFor(() => centre.TechTree.TechTreeRows.Count > 0, "the technology tree");
            _start.OnMainThread(centre.TechTree.TechTreeRows[0].Second.OnOpenCallback);
            _start.OnMainThread(_start.Form<TechInfoContext>(FormType.TechInfoForm).OnBuyClick);
            _start.WaitFor(() => Opened<MissingResourcesAdvancedPopup>() != null, "the mini-bank");
            _start.OnMainThread(Opened<MissingResourcesAdvancedPopup>().Context.OnOkClick);
            _start.WaitFor(() => openedOn(BlackMarketItemsContext.Tab.Resource) && Form<BlackMarketContext>().Items.MoneyKitCollection.Count > 0, "the black market's kits");
            _start.CloseAll();
        }

        /// <summary>
        /// Confirms the open purchase confirmation, as its OK button does.
        /// </summary>
        private void ConfirmPurchase()
        {
            _start.WaitFor(() => Opened<PurchaseConfirmationPopup>() != null, "the purchase confirmation");
            _start.OnMainThread(() => Opened<PurchaseConfirmationPopup>().Context.OnClick());
        }

        [Fact]
        public void BlackMarketKitIsBoughtWithGoldAndUsedAndMissingGoldOffersTheBank()
        {
            var market = OpenBlackMarket();
            var served = _start.Served;
            BlackMarketItemContext kit = null, dear = null;
            double gold = 0, money = 0;
            _start.OnMainThread(() =>
            {
                kit = market.Items.MoneyKitCollection.First(k => k.Id == 2080);
                dear = market.Items.MoneyKitCollection.First(k => k.Id == 2099);
                gold = ClientGold();
                money = User(u => u.Resources.Raw.Money);
                dear.OnBuyButtonClick();
            });
            // More gold than the user holds: the mini bank offers the bank for the missing gold.
            _start.WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.MissingGoldMoneyPopup, "the mini bank for the missing gold");
            _start.OnMainThread(() =>
            {
                var missing = Opened<MissingGoldMoneyPopup>().Context;
                Assert.Equal(5000 - gold, missing.MissingResources.Resources.GoldMoney);
                Assert.Equal(Localizer.Instance.Localize("forms-common-buttonToBank"), missing.ButtonText.Value);
                missing.ClosePopup();
                kit.OnBuyButtonClick();
            });
            ConfirmPurchase();
            _start.WaitFor(() => served.BlackMarketData.BlackMarketItems.Any(i => (int)i.Id == 2080), "the kit sold on the server");
            Assert.Equal(gold - 20, served.Account.Resources.GoldMoney);
            // The kits' list is made anew on each refresh.
            _start.WaitFor(() => (kit = market.Items.MoneyKitCollection.First(k => k.Id == 2080)).IsBought.Value, "the kit shown as bought");
            _start.OnMainThread(() =>
            {
                Assert.Equal(gold - 20, ClientGold());
                kit.OnUseItem();
            });
            _start.WaitFor(() => served.BlackMarketData.BlackMarketItems.All(i => (int)i.Id != 2080), "the kit used on the server");
            Assert.Equal(money + 300, served.Account.Resources.Money, 0);
            Assert.Equal(0, _start.ReadUser(u => u.BlackMarket.GetItemsCount(2080)));
            Assert.Equal(money + 300, _start.ReadUser(u => u.Resources.Raw.Money), 0);
            _start.OnMainThread(() => AppViewModel.Forms.CloseSync());
        }

        /// <summary>
        /// The top menu's VIP opens the status; activating it leads to the black market, where VIP
        /// points are bought into the user's items; used from there (the black market's own items),
        /// they raise the VIP level, which starts the VIP state. An activator can't be bought while the
        /// state runs; the one a second level brings is used from the user's items and prolongs the
        /// state. The my-items button then opens the user's items.
        /// </summary>
        [Fact]
        public void VipIsActivatedWithPointsUsedFromTheUsersItems()
        {
            VipStatusContext status = null;
            _start.OnMainThread(() => Opened<VipNavigationView>().Context.OnVipButtonClick());
            _start.WaitFor(() => (status = Opened<VipStatusForm>()?.Context) != null && status.VipInfoControl.Enabled, "the VIP status");
            _start.OnMainThread(() => status.VipInfoControl.ActivateStatusHandler());
            BlackMarketContext market = null;
            _start.WaitFor(() => (market = Opened<BlackMarketForm>()?.Context) != null && market.Items.VipPoints.Count > 0, "the black market's VIP points");
            var served = _start.Served;
            double gold = served.Account.Resources.GoldMoney;
            _start.OnMainThread(() => market.Items.VipPoints.First().OnBuyButtonClick());
            ConfirmPurchase();
            _start.WaitFor(() => served.BlackMarketData.BlackMarketItems.Any(i => (int)i.Id == 601), "the points sold on the server");
            Assert.Equal(gold - 10, served.Account.Resources.GoldMoney);

            _start.OnMainThread(() => market.TabIndex.Set((int)BlackMarketContext.Tab.OwnItems));
            _start.WaitFor(() => market.OwnItems.VipPointsCollection.Count == 1, "the points among the user's items");
            // The black market's tutorial is skipped: none holds a level-up popup back.
            _start.SkipTutorial();
            _start.OnMainThread(() => market.OwnItems.VipPointsCollection.First().OnUseItem());
            _start.WaitFor(() => served.VipData.ActiveState != null, "the VIP state on the server");
            Assert.Equal(1, served.VipData.VipLevel);
            _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.VipLevelUpPopup, "the new VIP level's popup");
            _start.OnMainThread(() =>
            {
                // One popup, with the level's bonuses
                Assert.Single(UnityEngine.Object.FindObjectsOfType<VipLevelUpPopup>(), p => p.IsOpened);
                Assert.NotEmpty(Opened<VipLevelUpPopup>().Context.Bonuses);
                Opened<VipLevelUpPopup>().Context.ClosePopup();
                Assert.Equal(1, User(u => u.Vip.VipLevel));
                Assert.NotNull(User(u => u.Vip.ActiveState));
                market.TabIndex.Set((int)BlackMarketContext.Tab.Items);
            });
            _start.WaitFor(() => market.Items.VipActivators.Count > 0, "the activators of the first VIP level");
            _start.OnMainThread(() => market.Items.VipActivators.First().OnBuyButtonClick());
            _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "the refusal of an activator while VIP runs");
            _start.OnMainThread(() =>
            {
                var alert = Opened<AlertPopup>().Context;
                Assert.Equal(Localizer.Instance.Localize("forms-blackMarket-buyVipActivator-message-activationInProgress"), alert.Message.Value);
                alert.FirstButtonClickCallback();
            });
            // More points raise the second level while the state runs: its activator (502) lands among
            // the user's items, and used from there it prolongs the state by its day on both sides.
            _start.OnMainThread(() => market.Items.VipPoints.First().OnBuyButtonClick());
            ConfirmPurchase();
            _start.OnMainThread(() => market.TabIndex.Set((int)BlackMarketContext.Tab.OwnItems));
            _start.WaitFor(() => market.OwnItems.VipPointsCollection.Count == 1, "the second points among the user's items");
            _start.OnMainThread(() => market.OwnItems.VipPointsCollection.First().OnUseItem());
            _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.VipLevelUpPopup, "the second VIP level's popup");
            _start.OnMainThread(() => Opened<VipLevelUpPopup>().Context.ClosePopup());
            _start.WaitFor(() => market.OwnItems.VipActivatorsCollection.Count == 1 && served.BlackMarketData.BlackMarketItems.Any(i => (int)i.Id == 502), "the level's activator among the user's items");
            _start.WaitForEdits();
            DateTime servedEnd = served.VipData.ActiveState.EndTime, clientEnd = _start.ReadUser(u => u.Vip.ActiveState.EndTime);
            _start.OnMainThread(() => market.OwnItems.VipActivatorsCollection.First().OnUseItem());
            _start.WaitFor(() => served.BlackMarketData.BlackMarketItems.All(i => (int)i.Id != 502), "the activator used on the server");
            _start.WaitForEdits();
            Assert.Equal(0, _start.ReadUser(u => u.BlackMarket.GetItemsCount(502)));
            Assert.Equal(servedEnd.AddDays(1), served.VipData.ActiveState.EndTime);
            Assert.Equal(clientEnd.AddDays(1), _start.ReadUser(u => u.Vip.ActiveState.EndTime), TimeSpan.FromSeconds(5));
            _start.OnMainThread(() =>
            {
                AppViewModel.Forms.CloseSync();
                Opened<MyItemsButtonView>().Context.OnClick();
            });
            _start.WaitFor(() => Opened<StormfallMyItemsForm>() != null, "my items");
            _start.OnMainThread(() => AppViewModel.Forms.CloseSync());
        }

        private double ClientCrystals()
        {
            return User(u => u.Resources.Raw.BlackCrystals);
        }

        /// <summary>
        /// The black market's proto-crystals tab lists the caravan boosts and the favourites offers;
        /// a boost and an offer are bought for black crystals (capacity and count raised, and listed
        /// as bought on the server); the dearest boost is more than the crystals left, and the
        /// program refuses it.
        /// </summary>
        [Fact]
        public void ProtoCrystalsBuyACaravanBoostAndFavouritesAndRefuseTooDearABoost()
        {
            var market = OpenBlackMarket();
            _start.OnMainThread(() => market.TabIndex.Set((int)BlackMarketContext.Tab.ProtoCrystals));
            var items = market.ProtoCrystals.Items;
            _start.WaitFor(() => items.Count == 5 && items.Last().CrystalsCount.Value == "30", "the proto-crystals offers");
            _start.OnMainThread(() => Assert.Equal(new[] { "20", "40", "80", "10", "30" }, items.Select(i => i.CrystalsCount.Value)));
            // The offers by their price (a full refresh of the user drops the bought ones)
            Action<string> buy = price => _start.OnMainThread(() => items.First(i => i.CrystalsCount.Value == price).OnClickCallback());
            var served = _start.Served;
            double crystals = _start.OnMainThread(ClientCrystals);
            Assert.Equal(crystals, served.Account.Resources.BlackCrystals);

            buy("20");
            _start.WaitFor(() => served.ConstructionData.CaravanCapacityPercentBoost == 10, "the caravan boost on the server");
            _start.WaitForEdits();
            buy("10");
            _start.WaitFor(() => served.KnownUsersData.ExtraFavoriteUsersCount == 5, "the favourites on the server");
            Assert.Equal(crystals - 30, served.Account.Resources.BlackCrystals);
            Assert.Single(served.CaravansCapacityBoosts);
            Assert.Single(served.ExtraFavoritePlayersBoosts);
            _start.WaitForEdits();
            _start.OnMainThread(() =>
            {
                Assert.Equal(crystals - 30, ClientCrystals());
                Assert.Equal(10, User(u => u.ConstructionData.CaravanCapacityPercentBoost));
                Assert.Equal(5, User(u => u.KnownUsers.ExtraFavoriteUsersCount));
            });
            buy("80");
            _start.WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the refusal of the dearest boost");
            _start.OnMainThread(() =>
            {
                var alert = Opened<AlertPopup>().Context;
                Assert.Equal(Localizer.Instance.Localize("model-logic-errorManager-shopNotEnoughResources"), alert.Message.Value);
                alert.FirstButtonClickCallback();
                Assert.Equal(crystals - 30, ClientCrystals());
            });
            Assert.Equal(10, served.ConstructionData.CaravanCapacityPercentBoost);
            _start.CloseAll();
        }

        /// <summary>
        /// The research centre → a technology at level 0 → its drawing's first part → the
        /// confirmation: the part is in the drawing archive and its gold is spent on both sides.
        /// </summary>
        [Fact]
        public void DrawingPartIsBoughtForGold()
        {
            _start.AsNewUser(() =>
            {
                _start.OpenBuilding(127);
                var centre = _start.Form<ScientificCenterContext>(FormType.ScientificCenterForm);
                _start.WaitFor(() => centre.TechTree.TechTreeRows.Count > 0, "the technology tree");
                _start.OnMainThread(centre.TechTree.TechTreeRows[0].First.OnOpenCallback);
                var tech = _start.Form<TechInfoContext>(FormType.TechInfoForm);
                _start.WaitFor(() => tech.Drawings.Count == 3, "the technology's drawing");
                double gold = _start.OnMainThread(ClientGold);
                _start.OnMainThread(tech.Drawings[0].OnClick);
                _start.WaitFor(() => Opened<ResourceSpecifiedPurchaseConfirmationPopup>() != null, "the drawing's confirmation");
                _start.OnMainThread(() => Opened<ResourceSpecifiedPurchaseConfirmationPopup>().Context.OnClick());
                var served = _start.Served;
                _start.WaitFor(() => served.DrawingArchive.Drawings.Any(d => d.TypeId == 1158), "the part on the server");
                Assert.Equal(new[] { 1, 0, 0 }, served.DrawingArchive.Drawings.Single(d => d.TypeId == 1158).DrawingInfo.DrawingParts);
                Assert.Equal(gold - 1, served.Account.Resources.GoldMoney);
                Assert.Equal(1, served.BlackMarketData.DrawingsPurchasesCount);
                _start.WaitFor(() => tech.Drawings[0].IsCollected.Value, "the part collected");
                _start.OnMainThread(() =>
                {
                    Assert.Equal(new[] { 1, 0, 0 }, User(u => u.Drawings.GetDrawing(1158).DrawingInfo.DrawingParts));
                    Assert.Equal(gold - 1, ClientGold());
                    Assert.Equal(1, User(u => u.BlackMarket.DrawingsPurchasesCount));
                });
            });
        }

        /// <summary>
        /// The black market's skin is bought and worn at once; its button then takes it off.
        /// </summary>
        [Fact]
        public void SkinIsBoughtWornAndTakenOff()
        {
            var market = OpenBlackMarket();
            BlackMarketSectorSkinsItemContext skin = null;
            _start.WaitFor(() => (skin = market.Items.Skins.Collection.SingleOrDefault()) != null && skin.GoldMoneyCount.Value == "50", "the skin");
            double gold = _start.OnMainThread(ClientGold);
            _start.OnMainThread(skin.OnClickCallback);
            ConfirmPurchase();
            var served = _start.Served;
            _start.WaitFor(() => served.CitySkinsData != null && served.CitySkinsData.CurrentSkinTypeId == 2000, "the skin worn on the server");
            Assert.Equal(new[] { 2000 }, served.CitySkinsData.PurchasedSkinTypeIds);
            Assert.Equal(gold - 50, served.Account.Resources.GoldMoney);
            _start.WaitForEdits();
            _start.OnMainThread(() =>
            {
                Assert.Equal(2000, User(u => u.Sector.SkinData.CurrentSkinTypeId));
                Assert.Equal(gold - 50, ClientGold());
                skin.OnClickCallback();
            });
            _start.WaitFor(() => served.CitySkinsData.CurrentSkinTypeId == -1, "the skin taken off on the server");
            Assert.Equal(-1, _start.ReadUser(u => u.Sector.SkinData.CurrentSkinTypeId));
            _start.CloseAll();
        }

        /// <summary>
        /// The guard robot's info → Improve → the building shop's stronger robot → its upgrade: the
        /// robot is the new type at level 0 under construction, for the difference of the prices.
        /// </summary>
        [Fact]
        public void RobotIsUpgradedToAStrongerOne()
        {
            _start.AsNewUser(() =>
            {
                _start.OpenBuilding(160);
                var info = _start.Form<BuildingInfoContext>(FormType.BuildingInfoForm);
                var controls = info.BuildingInfo.DefenseBuildingControlls;
                _start.WaitFor(() => controls.ImproveButtonVisibility.Value, "the Improve button");
                double money = _start.ReadUser(u => u.Resources.Raw.Money);
                _start.OnMainThread(controls.OnImprove);
                var shop = _start.Form<BuildingShopContext>(FormType.BuildingShopForm);
                _start.WaitFor(() => shop.DefensiveBuildings.Count == 1, "the stronger robot");
                _start.OnMainThread(shop.DefensiveBuildings.Single(i => i.Type.Id == 161).OnOpenCallback);
                var upgrade = _start.Form<BuildingInfoContext>(FormType.BuildingInfoForm).BuildingInfo.UpgradeObject;
                _start.WaitFor(() => upgrade.ActionButtonVisibility.Value, "the upgrade button");
                _start.OnMainThread(upgrade.OnActionClick);
                var robot = _start.Served.Sector.SectorScene.SceneObjects.Single(o => o.Id == 19);
                _start.WaitFor(() => robot.TypeId == 161, "the robot upgraded on the server");
                Assert.Equal(0, robot.ConstructionInfo.Level);
                Assert.NotNull(robot.ConstructionInfo.ConstructionFinishTime);
                Assert.Equal(money - 500, _start.Served.Account.Resources.Money, 0);
                _start.WaitForEdits();
                _start.OnMainThread(() =>
                {
                    var upgraded = User(u => u.Sector.GetBuilding(19));
                    Assert.Equal(161, upgraded.TypeId);
                    Assert.True(upgraded.Level == 0 && upgraded.ConstructionInfo.IsInProgress);
                });
            });
        }

        /// <summary>
        /// Once the start's offer is closed, the start's auto-open shows the blue-light popup with
        /// the user's bonus, which it takes off the user on both sides; after it, a popup opens with
        /// its view.
        /// </summary>
        [Fact]
        public void BlueLightShowsTheBonusAndThePopupsAfterItOpenWithTheirViews()
        {
            var shown = _start.StartBlueLight;
            Assert.Equal("Blue light chest", shown.Name.Value);
            Assert.Single(shown.Content);
            Assert.Empty(_start.Served.BluelightData.BluelightByEventIds.Values.Single().ObtainedBonusIds);
            Assert.Empty(_start.ReadUser(u => u.Bluelight.States.Single().ObtainedBonusIds));

            var market = OpenBlackMarket();
            _start.OnMainThread(() => market.Items.MoneyKitCollection.First(k => k.Id == 2080).OnBuyButtonClick());
            _start.WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.PurchaseConfirmationPopup && Opened<PurchaseConfirmationPopup>() != null, "the purchase confirmation");
            _start.CloseAll();
        }

        /// <summary>
        /// J28: the promotion the data gives the user opens its offer by itself from the start (the
        /// auto-open's first query), and showing it marked it read on the server and the client.
        /// </summary>
        [Fact]
        public void OfferOpensByItselfFromTheStartAndIsMarkedRead()
        {
            var promotion = _start.Served.TriggerData.TriggerPromotions.Single();
            _start.WaitFor(() => promotion.State == TriggerPromotionStateId.IsRead, "the offer read on the server");
            _start.WaitFor(() => User(u => u.Triggers.GetActivePromotion()).State == TriggerPromotionStateId.IsRead, "the offer read on the client");
        }
    }
}
#endif
