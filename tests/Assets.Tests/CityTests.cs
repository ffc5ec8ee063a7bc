#if WEB_IN_BUILD
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization.Json2;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingShop;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Forms.Bioreactor;
using Assets.ViewModel.Forms.Bunker;
using Assets.ViewModel.Forms.Obelisk;
using Assets.ViewModel.Forms.ScientificCenter;
using Assets.ViewModel.Forms.Radar;
using Assets.ViewModel.Forms.HospitalForm;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Forms.UnitShop;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Forms.UnitShop;
using Assets.ViewModel.Popups;
using Assets.Views.Common;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.Views.Stormfall.Controls;
using Xunit;
using static Assets.Tests.StartFixture;

namespace Assets.Tests
{
    /// <summary>
    /// The city's jobs as a user taps them in the running start: the sector's building contexts
    /// and the forms they open, against the stand-in server's copy of the user.
    /// </summary>
    [Collection("Start")]
    public class CityTests
    {
        private readonly StartFixture _start;

        public CityTests(StartFixture start)
        {
            _start = start;
            _start.WaitForMainScene();
            WaitForTheFirstNormalization();
            // A tutorial running (the new user's intro) closes the forms it does not lead to: the
            // user skips it, as its popup's skip button does.
            _start.SkipTutorial();
        }

        /// <summary>
        /// The context of the popup shown on top of its kind (popups open on the next frame).
        /// </summary>
        private TContext Popup<TContext>(Func<TContext, bool> which = null) where TContext : class, IContext
        {
            TContext context = null;
            _start.WaitFor(() => (context = UnityEngine.Object.FindObjectsOfType<BaseView>().Where(v => v.gameObject.activeInHierarchy)
                .Select(v => v.Context).OfType<TContext>().FirstOrDefault(c => which == null || which(c))) != null, typeof(TContext).Name);
            return context;
        }

        /// <summary>
        /// The server's copy as the wire carries it, loaded as a full refresh loads it: the client
        /// normalizes from the copy's time.
        /// </summary>
        private void FullRefreshFromTheServersCopy()
        {
            var copy = Json2.DeserializeStr<UserGameData>(Json2.SerializeStr(_start.Served));
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.EditUser())
                {
                    user.UpdateOnFullUserRefresh(copy);
                    Normalizer.Normalize(user);
                }
            });
        }

        /// <summary>
        /// The header's figures (income, limits) are known after the first normalization, a second
        /// after the start.
        /// </summary>
        private void WaitForTheFirstNormalization()
        {
            _start.WaitFor(() => User(u => u.Resources.ResourcesLimit.Money) > 0, "the first normalization");
        }

        /// <summary>
        /// The build or upgrade button, once the form shows it.
        /// </summary>
        private void Build(UpgradeObjectContext building)
        {
            _start.WaitFor(() => building.ActionButtonVisibility.Value, "the build button");
            _start.OnMainThread(building.OnActionClick);
        }

        /// <summary>
        /// The next request, as the user thread sends it on its time.
        /// </summary>
        private void Refresh()
        {
            _start.OnMainThread(() => new AutoRefreshCmd().Execute());
        }

        /// <summary>
        /// The uranium mine's clicker shows what its own store holds; a tap moves it into the
        /// user's uranium and hides the clicker for its cooldown (no second collect is offered);
        /// the next request carries the collect to the server.
        /// </summary>
        [Fact]
        public void MineClickerCollectsIntoTheUsersResources()
        {
            SectorBuildingClickerContext clicker = null;
            _start.WaitFor(() =>
            {
                clicker = Sector.Buildings.Select(b => b.Context.Value).OfType<SectorBuildingClickerContext>()
                    .FirstOrDefault(c => c.Building.Value != null && c.Building.Value.TypeId == 102);
                return clicker != null && clicker.ClickerVisibility.Value;
            }, "the mine's clicker");
            var before = _start.ReadUser(u => u.Resources.Raw.Uranium);
            var servedBefore = _start.Served.Account.Resources.Uranium;

            _start.OnMainThread(clicker.OnClickClicker);
            var collected = _start.ReadUser(u => u.Resources.Raw.Uranium) - before;
            Assert.True(collected >= 50, "collected " + collected);
            Assert.False(clicker.ClickerVisibility.Value);

            Refresh();
            _start.WaitFor(() => _start.Served.Account.Resources.Uranium > servedBefore, "the collect on the server");
            Assert.Equal(servedBefore + collected, _start.Served.Account.Resources.Uranium, 3);
        }

        /// <summary>
        /// A free slot opens the building shop; the barracks' info form builds it; it finishes at
        /// its time, and a full refresh from the server's copy shows it finished with the same
        /// experience. The workers tab hires a second worker for gold; the third costs more gold
        /// than the user has, and the mini-bank opens instead.
        /// </summary>
        [Fact]
        public void BarracksIsBuiltInAFreeSlotAndAWorkerHired()
        {
            SectorBuildingInfoContext slot = null;
            _start.OnMainThread(() => slot = Sector.Buildings.Select(b => b.Context.Value).First(c => c.Building.Value == null
                && StaticData.Current.SlotData.Slots.Find(s => s.Id == c.Slot.Value.SlotId).KindId == SlotKindId.Standard));
            var slotId = slot.Slot.Value.SlotId;
            _start.OnMainThread(slot.Click);
            var shop = _start.Form<BuildingShopContext>(FormType.BuildingShopForm);
            _start.OnMainThread(shop.RegularBuildings.First(i => i.Type.Id == 112).OnOpenCallback);
            var info = _start.Form<BuildingInfoContext>(FormType.BuildingInfoForm);
            Build(info.BuildingInfo.UpgradeObject);

            Func<UserReadContext, SceneObject> barracks = u => u.Sector.GetBuildingOnSlot(slotId);
            _start.WaitFor(() => User(u => barracks(u) != null && barracks(u).Id > 0 && barracks(u).Level == 1), "the barracks finished");
            var served = _start.Served.Sector.SectorScene.SceneObjects.Single(o => o.GraphicsInfo.SlotId == slotId);
            Assert.Equal(112, served.TypeId);
            Refresh();
            _start.WaitFor(() => served.ConstructionInfo.Level == 1 && served.ConstructionInfo.ConstructionFinishTime == null, "the barracks finished on the server");
            var experience = _start.ReadUser(u => u.Experience.Experience);
            FullRefreshFromTheServersCopy();
            Assert.Equal(1, _start.ReadUser(barracks).Level);
            Assert.Equal(experience, _start.ReadUser(u => u.Experience.Experience));

            var workers = _start.ReadUser(u => u.ConstructionData.ConstructionWorkersCount);
            _start.CloseAll();
            _start.OnMainThread(() => AppViewModel.Forms.OpenSync(FormType.BuildingShopForm, new BuildingShopContext.State { TabToOpen = BuildingShopContext.Tabs.Workers }));
            shop = _start.Form<BuildingShopContext>(FormType.BuildingShopForm);
            _start.OnMainThread(shop.Workers[workers].OnBuyClick);
            _start.OnMainThread(Popup<AlertPopupContext>().FirstButtonClickCallback);
            _start.WaitFor(() => _start.Served.ConstructionData.ConstructionWorkersCount == workers + 1, "the worker on the server");
            Assert.Equal(workers + 1, _start.ReadUser(u => u.ConstructionData.ConstructionWorkersCount));

            _start.OnMainThread(shop.Workers[workers + 1].OnBuyClick);
            Popup<MissingGoldMoneyContext>();
            Assert.Equal(workers + 1, _start.ReadUser(u => u.ConstructionData.ConstructionWorkersCount));
            _start.CloseAll();
        }

        private BuildingInfoContext OpenBuilding(int typeId)
        {
            OpenFromSector(typeId);
            return _start.Form<BuildingInfoContext>(FormType.BuildingInfoForm);
        }

        private SceneObject Served(long id)
        {
            return _start.Served.Sector.SectorScene.SceneObjects.Single(o => o.Id == id);
        }

        /// <summary>
        /// The warehouse's info form upgrades it (a second tap while it is building sends nothing)
        /// and it reaches the next level at its time; the titanium shaft's upgrade is cancelled and
        /// its price comes back; the broken turret's clicker repairs it.
        /// </summary>
        [Fact]
        public void WarehouseUpgradedShaftUpgradeCancelledTurretRepaired()
        {
            var warehouse = _start.ReadUser(u => u.Sector.GetBuildingByType(108));
            var level = _start.ReadUser(u => warehouse.Level);
            var money = _start.ReadUser(u => u.Resources.Raw.Money);
            var info = OpenBuilding(108);
            Build(info.BuildingInfo.UpgradeObject);
            _start.WaitFor(() => User(u => u.Sector.GetBuilding(warehouse.Id).ConstructionInfo.IsInProgress), "the upgrade");
            var paid = money - _start.ReadUser(u => u.Resources.Raw.Money);
            _start.OnMainThread(info.BuildingInfo.UpgradeObject.OnActionClick);
            _start.WaitFor(() => User(u => u.Sector.GetBuilding(warehouse.Id).Level) == level + 1, "the next level");
            Assert.InRange(money - paid - _start.ReadUser(u => u.Resources.Raw.Money), -1, 0);
            Refresh();
            _start.WaitFor(() => Served(warehouse.Id).ConstructionInfo.Level == level + 1, "the next level on the server");
            _start.CloseAll();

            var shaft = _start.ReadUser(u => u.Sector.GetBuildingByType(104));
            money = _start.ReadUser(u => u.Resources.Raw.Money);
            info = OpenBuilding(104);
            Build(info.BuildingInfo.UpgradeObject);
            _start.WaitFor(() => Served(shaft.Id).ConstructionInfo.ConstructionFinishTime != null, "the upgrade on the server");
            _start.OnMainThread(info.BuildingInfo.UpgradeObject.OnCancelClick);
            _start.WaitFor(() => Served(shaft.Id).ConstructionInfo.ConstructionFinishTime == null, "the cancel on the server");
            Assert.InRange(money - _start.ReadUser(u => u.Resources.Raw.Money), -1, 0);
            Assert.False(_start.ReadUser(u => u.Sector.GetBuilding(shaft.Id).ConstructionInfo.IsInProgress));
            _start.CloseAll();

            SectorBuildingClickerContext turret = null;
            _start.OnMainThread(() => turret = Sector.Buildings.Select(b => b.Context.Value).OfType<SectorBuildingClickerContext>()
                .First(c => c.Building.Value != null && c.Building.Value.TypeId == 122));
            var turretId = turret.Building.Value.BuildingId;
            _start.OnMainThread(turret.OnClickClicker);
            _start.WaitFor(() => Served(turretId).ConstructionInfo.ConstructionFinishTime != null, "the repair on the server");
            _start.WaitFor(() => !User(u => u.Sector.GetBuilding(turretId).BuildingInfo.Broken), "the turret mended");
            Refresh();
            _start.WaitFor(() => !Served(turretId).BuildingInfo.Broken, "the turret mended on the server");
        }

        private BunkerContext OpenBunker(BunkerContext.Tab tab)
        {
            _start.OnMainThread(() => Sector.Bunker.Context.Value.Click());
            var bunker = _start.Form<BunkerContext>(FormType.BunkerForm);
            _start.OnMainThread(() => bunker.TabIndex.Set((int)tab));
            return bunker;
        }

        /// <summary>
        /// The boost form refuses a building that is not under construction (it closes); the
        /// bunker's upgrade then takes the owned five-minute item, which moves its finish time five
        /// minutes earlier on the client and on the server's copy, and the free boost of the last
        /// minutes finishes it.
        /// </summary>
        [Fact]
        public void BoostItemShortensTheBunkersUpgrade()
        {
            var boostOpened = false;
            Action<IFormState> seen = form => boostOpened |= form.Type == FormType.BoostForm && form.IsOpened;
            var bunker = OpenBunker(BunkerContext.Tab.BuildingInfo);
            _start.OnMainThread(() => AppViewModel.Forms.OnFormStateChanged += seen);
            _start.OnMainThread(bunker.BuildingInfo.UpgradeObject.OnBoostClick);
            _start.WaitFor(() => boostOpened && AppViewModel.Forms.CurrentForm == null, "the boost form to close");
            _start.OnMainThread(() => AppViewModel.Forms.OnFormStateChanged -= seen);

            var id = _start.ReadUser(u => u.Sector.GetBuildingByType(150).Id);
            bunker = OpenBunker(BunkerContext.Tab.BuildingInfo);
            Build(bunker.BuildingInfo.UpgradeObject);
            _start.WaitFor(() => Served(id).ConstructionInfo.ConstructionFinishTime != null, "the upgrade on the server");
            var finish = Served(id).ConstructionInfo.ConstructionFinishTime.Value;
            var items = _start.ReadUser(u => u.BlackMarket.GetItemsCount(302));

            _start.OnMainThread(bunker.BuildingInfo.UpgradeObject.OnBoostClick);
            var boost = _start.Form<BoostContext>(FormType.BoostForm);
            _start.WaitFor(() => boost.Boosts.Count > 0, "the owned boost items");
            _start.OnMainThread(boost.Boosts.First().OnUseItem);
            _start.WaitFor(() => Served(id).ConstructionInfo.ConstructionFinishTime < finish, "the boost on the server");
            Assert.Equal(finish.AddMinutes(-5), Served(id).ConstructionInfo.ConstructionFinishTime);
            Assert.Equal(finish.AddMinutes(-5), _start.ReadUser(u => u.Sector.GetBuilding(id).ConstructionInfo.ConstructionFinishTime));
            Assert.Equal(items - 1, _start.ReadUser(u => u.BlackMarket.GetItemsCount(302)));

            _start.WaitFor(() => boost.FreeBoost.Value, "the free boost for the last minutes");
            _start.OnMainThread(boost.OnBoost);
            _start.WaitFor(() => User(u => u.Sector.GetBuilding(id).Level) == 2, "the upgrade finished");
            Refresh();
            _start.WaitFor(() => Served(id).ConstructionInfo.Level == 2, "the upgrade finished on the server");
            _start.CloseAll();
        }

        private static long Infantry(UserReadContext user)
        {
            long count;
            return user.Troops.Get().CountByType.TryGetValue(1, out count) ? count : 0;
        }

        /// <summary>
        /// Bottom menu (or the given opener) → unit shop → infantry: the count is trained from the
        /// unit's form (the city earns no credits an hour: the upkeep warning asks, the user goes
        /// on); the shop opens again on its queue tab, whose infantry queue is given once it shows
        /// the order.
        /// </summary>
        private UnitShopQueueItemContext TrainInfantry(int count, Action open = null)
        {
            _start.OnMainThread(open ?? (() => Menu().OnShowUnitShopClick()));
            var shop = _start.Form<UnitShopContext>(FormType.UnitShopForm);
            _start.WaitFor(() => shop.Infantry.Collection.Any(i => i.Type.Value.Id == 1), "the infantry in the shop");
            _start.OnMainThread(() => shop.Infantry.Collection.First(i => i.Type.Value.Id == 1).OnOpenCallback());
            var unit = _start.Form<UnitInfoContext>(FormType.UnitInfoForm);
            _start.OnMainThread(() => unit.DefaultContext.InputSelectorValue.Set(count));
            _start.OnMainThread(unit.DefaultContext.StartTrainingUnits);
            _start.OnMainThread(Popup<ConsumptionPerHourExceedPopupContext>().OnOkClick);
            shop = _start.Form<UnitShopContext>(FormType.UnitShopForm);
            _start.WaitForEdits();
            _start.WaitFor(() => shop.Queue.InfantryQueue.IsActive.Value, "the order in the queue");
            return shop.Queue.InfantryQueue;
        }

        /// <summary>
        /// The boost form's first owned item used, or its price paid (the purchase confirmation
        /// asks first).
        /// </summary>
        private void Boost(bool item)
        {
            var boost = _start.Form<BoostContext>(FormType.BoostForm);
            _start.WaitFor(() => boost.Boosts.Count > 0, "the owned boost items");
            _start.OnMainThread(item ? boost.Boosts.First().OnUseItem : boost.OnBoost);
            if (!item)
                _start.OnMainThread(Popup<PurchaseConfirmationContext>().OnClick);
            _start.WaitForEdits();
        }

        /// <summary>
        /// A new user's troops (the order named by the server's id on both sides): an order and a
        /// queue of two are each finished once with the owned five-minute item and once for gold
        /// from the queue tab's boost form; the obelisk's skill being learned takes the last item,
        /// and the next, with no item left, is bought for gold at once. Units, levels and gold
        /// agree on both sides.
        /// </summary>
        [Fact]
        public void TroopsOrderQueueAndSkillBoostedWithAnItemAndWithGold()
        {
            _start.AsNewUser(() =>
            {
                var served = _start.Served;
                var troops = _start.ReadUser(Infantry);
                var gold = _start.ReadUser(u => u.Resources.Raw.GoldMoney);
                foreach (var queue in new[] { false, true })
                    foreach (var item in new[] { true, false })
                    {
                        var infantry = TrainInfantry(3);
                        Assert.Equal(served.TroopsData.TroopsFactory.Orders.Single().Id, _start.ReadUser(u => u.Troops.Factory.Orders.Single().Id));
                        if (queue)
                            TrainInfantry(3);
                        var firstUnit = served.TroopsData.TroopsFactory.Orders[0].ConstructionInfo.ConstructionFinishTime.Value;
                        _start.OnMainThread(queue ? (Action)infantry.OnBoostAllClick : infantry.OnBoostClick);
                        Boost(item);
                        troops += queue ? 6 : 3;
                        _start.WaitFor(() => User(Infantry) == troops && !User(u => u.Troops.Factory.Orders.Any()), "the units trained");
                        // An item's time counts from its use, not from the current unit's end.
                        Assert.True(DateTime.UtcNow < firstUnit, "trained before the first unit's time");
                        Assert.Empty(served.TroopsData.TroopsFactory.Orders);
                        Assert.Equal(troops, served.TroopsData.Troops.CountByType[1]);
                        _start.CloseAll();
                    }

                var skills = served.SkillData;
                foreach (var second in new[] { true, false })
                {
                    // The boost closes the forms: the obelisk is opened again.
                    OpenFromSector(144);
                    var obelisk = _start.Form<ObeliskContext>(FormType.ObeliskForm);
                    _start.WaitFor(() => obelisk.SkillTreeRows.Count > 0, "the skill tree");
                    var skill = second ? obelisk.SkillTreeRows[0].Second : obelisk.SkillTreeRows[0].First;
                    var level = skills.Skills.Find(k => k.TypeId == skill.Type.Id)?.ConstructionInfo.Level ?? 0;
                    _start.OnMainThread(skill.OnOpenCallback);
                    // The skill popup's context is internal: its button's binding calls OnClick by name.
                    var skillInfo = Popup<IContext>(c => c.GetType().Name == "SkillInfoPopupContext");
                    _start.OnMainThread(() => skillInfo.GetType().GetMethod("OnClick").Invoke(skillInfo, null));
                    _start.WaitFor(() => skill.IsInProgress.Value, "the skill being learned");
                    _start.OnMainThread(skill.OnBoostClick);
                    if (second)
                        Boost(true);
                    else
                        _start.OnMainThread(Popup<PurchaseConfirmationContext>().OnClick);
                    _start.WaitFor(() => User(u => u.Skills[skill.Type.Id]?.ConstructionInfo.Level) == level + 1, "the skill learned");
                    Refresh();
                    _start.WaitFor(() => skills.Skills.Find(k => k.TypeId == skill.Type.Id).ConstructionInfo.Level == level + 1, "the skill learned on the server");
                }
                Assert.Equal(0, _start.ReadUser(u => u.BlackMarket.GetItemsCount(302)));
                // The least price, a gold each
                Assert.Equal(gold - 3, _start.ReadUser(u => u.Resources.Raw.GoldMoney), 3);
                Assert.Equal(gold - 3, served.Account.Resources.GoldMoney, 3);
            });
        }

        /// <summary>
        /// Two infantry trained from the unit shop show in the own troops' info; the sector's bunker
        /// clicker opens the bunker on its troops; the hospital opens on its building, sends nothing
        /// while no loss is selected, and brings back the free losses and, for gold, some of the
        /// paid ones.
        /// </summary>
        [Fact]
        public void TroopsTrainedShownAndHealedInTheHospital()
        {
            var troops = _start.ReadUser(Infantry);
            TrainInfantry(2);
            _start.WaitFor(() => User(Infantry) == troops + 2, "two infantry trained");
            Assert.Single(_start.Served.TroopsData.TroopsFactory.Orders, o => o.TypeId == 1 && o.TotalCount == 2);

            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
            {
                OwnerId = AppModel.UserId, TargetId = AppModel.UserId, FilterCategory = TroopsFilterCategories.ThisUserAll
            }));
            var info = _start.Form<TroopsInfoContext>(FormType.TroopsInfo);
            _start.WaitFor(() => info.TroopsInfo.TotalTroopsAmount == User(Infantry), "the troops' info");

            _start.OnMainThread(() => Sector.Clickers.OnBunkerClick());
            var bunker = _start.Form<BunkerContext>(FormType.BunkerForm);
            _start.WaitFor(() => bunker.TabIndex.Value == (int)BunkerContext.Tab.TroopsInfo && bunker.TitleText.Value == "Bunker", "the bunker's troops");
            _start.CloseAll();

            var served = _start.Served.TroopsData;
            Refresh();
            _start.WaitFor(() => !served.TroopsFactory.Orders.Any(), "the training finished on the server");
            var freeLosses = served.FreeTroopsLosses.Sum(l => l.Losses.CountByType.Values.Sum());
            var servedTroops = served.Troops.CountByType[1];
            var gold = _start.ReadUser(u => u.Resources.Raw.GoldMoney);
            troops = _start.ReadUser(Infantry);
            _start.OnMainThread(() => Sector.Hospital.Context.Value.Click());
            var hospital = _start.Form<HospitalFormContext>(FormType.HospitalForm);
            _start.WaitFor(() => hospital.Hospital.HospitalItems.Count == 2, "the free and paid losses");
            _start.OnMainThread(hospital.Hospital.OnRessurectLosses);
            _start.OnMainThread(() => { });
            Assert.Equal(troops, _start.ReadUser(Infantry));

            var free = hospital.Hospital.HospitalItems.First(i => i.IsFree.Value);
            var paid = hospital.Hospital.HospitalItems.First(i => !i.IsFree.Value);
            _start.OnMainThread(() => free.InputSelectorValue.Set(free.MaxUnitQuantity.Value));
            _start.OnMainThread(() => paid.InputSelectorValue.Set(2));
            // The hospital's tutorial saves itself as it opens: the user taps once that is answered.
            _start.WaitForEdits();
            _start.OnMainThread(hospital.Hospital.OnRessurectLosses);
            _start.OnMainThread(Popup<PurchaseConfirmationContext>().OnClick);
            _start.WaitFor(() => User(Infantry) == troops + freeLosses + 2, "the losses healed");
            _start.WaitFor(() => served.Troops.CountByType[1] == servedTroops + freeLosses + 2, "the losses healed on the server");
            Assert.Equal(gold - 2 * 2, _start.ReadUser(u => u.Resources.Raw.GoldMoney), 3);
            _start.CloseAll();
        }

        /// <summary>
        /// The action panel's infantry item opens the unit shop, where two infantry are ordered; while
        /// the order runs, the item's time left and progress move between two readings.
        /// </summary>
        [Fact]
        public void TroopsOrderTimeAndProgressMoveOnTheActionPanel()
        {
            var troops = _start.ReadUser(Infantry);
            var item = _start.OnMainThread(() => Opened<StormfallActionPanel>().Context.Training.Infantry);
            TrainInfantry(2, item.OnActionButtonClick);
            string time = null;
            float progress = 0;
            _start.WaitFor(() => (time = item.TimeLeft.Value) != "" && (progress = item.Progress.Value) > 0, "the order on the panel");
            _start.WaitFor(() => item.TimeLeft.Value != time && item.Progress.Value > progress, "the order's time moving");
            _start.WaitFor(() => User(Infantry) == troops + 2, "two infantry trained");
            _start.CloseAll();
        }

        /// <summary>
        /// The unit shop's queue tab, shown with every queue empty, leaves its empty state once an
        /// infantry order is placed while it stays open.
        /// </summary>
        [Fact]
        public void QueueTabLeavesItsEmptyStateWhenAnOrderIsPlaced()
        {
            var troops = _start.ReadUser(Infantry);
            _start.WaitFor(() => !User(u => u.Troops.Factory.Orders.Any()), "no order queued");
            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopContext.State { TabToOpen = UnitShopContext.Tab.Queue }));
            var shop = _start.Form<UnitShopContext>(FormType.UnitShopForm);
            _start.WaitFor(() => shop.Queue.IsEmptyQueue.Value, "the empty queue tab");
            _start.OnMainThread(() => new BuyTroopsCmd(SceneObjectFactory.MakeBuyingTroops(StaticData.GetObjectType(1), 1)).Execute());
            _start.WaitFor(() => !shop.Queue.IsEmptyQueue.Value, "the order on the queue tab");
            _start.WaitFor(() => User(Infantry) == troops + 1, "the unit trained");
            _start.CloseAll();
        }

        private void OpenFromSector(int typeId)
        {
            _start.OnMainThread(() => Sector.Buildings.Concat(new[] { Sector.ResearchCenter }).Select(b => b.Context.Value)
                .First(c => c.Building.Value != null && c.Building.Value.TypeId == typeId).Click());
        }

        /// <summary>
        /// The research centre's tree opens with no refresh error while the user holds none of its
        /// technologies, and opens one of them, whose research finishes at its time (a second tap
        /// while it runs sends nothing) and is then held once on the client and on the server; the
        /// obelisk improves a skill with a free point and takes a point back from another for gold;
        /// the bioreactor starts a timed conversion.
        /// </summary>
        [Fact]
        public void TechnologyResearchedSkillImprovedPointDiscardedConversionStarted()
        {
            Func<UserGameData, SceneObject> served = data =>
                data.TechnologyCenter.ReasearchedTechnologies.Single(t => t.TypeId == 1058);
            ScientificCenterContext centre = null;
            Assert.DoesNotContain("Refresh error", Logged(text =>
            {
                OpenFromSector(127);
                centre = _start.Form<ScientificCenterContext>(FormType.ScientificCenterForm);
                _start.WaitFor(() => centre.TechTree.TechTreeRows.Count > 0, "the technology tree");
            }));
            // Row 0 holds 1058 and 1059 only: its empty third cell opens nothing when tapped.
            Assert.Null(Record.Exception(() => _start.OnMainThread(centre.TechTree.TechTreeRows[0].Third.OnOpenCallback)));
            Assert.Equal(FormType.ScientificCenterForm, _start.OnMainThread(() => AppViewModel.Forms.CurrentForm.Type));
            _start.OnMainThread(centre.TechTree.TechTreeRows[0].First.OnOpenCallback);
            var tech = _start.Form<TechInfoContext>(FormType.TechInfoForm);
            _start.OnMainThread(tech.OnBuyClick);
            _start.WaitFor(() => served(_start.Served).ConstructionInfo.ConstructionFinishTime != null, "the research on the server");
            _start.OnMainThread(tech.OnBuyClick);
            _start.WaitFor(() => User(u => u.Technologies[1058]?.Level) == 1, "the research finished");
            Assert.Single(_start.ReadUser(u => u.Technologies.Get().Where(t => t.TypeId == 1058).ToList()));
            Refresh();
            _start.WaitFor(() => served(_start.Served).ConstructionInfo.Level == 1, "the research finished on the server");
            Assert.Null(served(_start.Served).ConstructionInfo.ConstructionFinishTime);
            _start.CloseAll();

            var skills = _start.Served.SkillData;
            var points = skills.SkillPoints;
            OpenFromSector(144);
            var obelisk = _start.Form<ObeliskContext>(FormType.ObeliskForm);
            _start.WaitFor(() => obelisk.SkillTreeRows.Count > 0, "the skill tree");
            _start.OnMainThread(obelisk.SkillTreeRows[0].Second.OnOpenCallback);
            // The skill popup's context is internal: its button's binding calls OnClick by name.
            var skillInfo = Popup<IContext>(c => c.GetType().Name == "SkillInfoPopupContext");
            _start.OnMainThread(() => skillInfo.GetType().GetMethod("OnClick").Invoke(skillInfo, null));
            _start.WaitFor(() => skills.Skills.Any(k => k.TypeId == 2 && k.ConstructionInfo.ConstructionFinishTime != null), "the skill on the server");
            Assert.Equal(points - 1, skills.SkillPoints);

            var gold = _start.ReadUser(u => u.Resources.Raw.GoldMoney);
            _start.OnMainThread(obelisk.OnChange);
            _start.OnMainThread(obelisk.SkillTreeRows[0].First.OnDiscard);
            _start.OnMainThread(obelisk.OnApply);
            _start.OnMainThread(Popup<PurchaseConfirmationContext>().OnClick);
            _start.WaitFor(() => skills.SkillPoints == points, "the point back on the server");
            Assert.Equal(0, skills.Skills.Single(k => k.TypeId == 1).ConstructionInfo.Level);
            Assert.Equal(gold - 10, _start.ReadUser(u => u.Resources.Raw.GoldMoney), 3);
            _start.CloseAll();

            OpenFromSector(149);
            var bioreactor = _start.Form<BioreactorContext>(FormType.BioreactorForm);
            _start.WaitFor(() => bioreactor.Items.Count > 0, "the timed conversions");
            _start.OnMainThread(bioreactor.Items[0].OnDonateClick);
            _start.OnMainThread(Popup<MissingGoldMoneyContext>().OnClick);
            _start.WaitFor(() => _start.Served.ResourcesConversionData.CurrentJob != null, "the conversion on the server");
            Assert.NotNull(_start.ReadUser(u => u.ResourcesConversion.CurrentJob));
            _start.CloseAll();
        }

        /// <summary>
        /// A new user's research that the server refuses, its copy of the user having spent the
        /// credits elsewhere, gives the client back the credits the research took.
        /// </summary>
        [Fact]
        public void ResearchRefusedByTheServerGivesItsPriceBack()
        {
            _start.AsNewUser(() =>
            {
                OpenFromSector(127);
                var centre = _start.Form<ScientificCenterContext>(FormType.ScientificCenterForm);
                _start.WaitFor(() => centre.TechTree.TechTreeRows.Count > 0, "the technology tree");
                _start.OnMainThread(centre.TechTree.TechTreeRows[0].First.OnOpenCallback);
                var tech = _start.Form<TechInfoContext>(FormType.TechInfoForm);
                var money = _start.ReadUser(u => u.Resources.Raw.Money);
                _start.Served.Account.Resources.Money = 0;
                _start.OnMainThread(tech.OnBuyClick);
                _start.WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the server's refusal");
                Assert.True(_start.ReadUser(u => u.Resources.Raw.Money) >= money);
            });
        }

        /// <summary>
        /// The radar asked to open on its side-missions tab shows its story map with no refresh
        /// error; from the raid places, that tab takes their place again.
        /// </summary>
        [Fact]
        public void RadarOpensOnItsSideMissionsTabAndSwitchesToIt()
        {
            RadarContext radar = null;
            try
            {
                Assert.DoesNotContain("Refresh error", Logged(text =>
                {
                    _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.SideMissions)));
                    radar = _start.Form<RadarContext>(FormType.RadarForm);
                    _start.WaitFor(() => radar.StoryMap.Enabled, "the story map");
                }));
                _start.OnMainThread(() => radar.TabIndex.Set((int)RadarContext.Tab.RaidLocations));
                Assert.True(radar.RaidLocations.Enabled);
                _start.OnMainThread(() => radar.TabIndex.Set((int)RadarContext.Tab.SideMissions));
                Assert.False(radar.RaidLocations.Enabled);
                Assert.True(radar.StoryMap.Enabled);
            }
            finally
            {
                _start.CloseAll();
            }
        }

        /// <summary>
        /// The radar asked to open on its mines, as a quest asks, lists the mines in its range,
        /// and asked to open on its temporary mines, as a quest or a tournament asks, lists them,
        /// each with no refresh error.
        /// </summary>
        [Fact]
        public void RadarOpensOnItsMinesAndTemporaryMinesTabs()
        {
            var waits = new Dictionary<RadarContext.Tab, Func<RadarContext, bool>>
            {
                { RadarContext.Tab.Locations, radar => radar.Locations.Collection.Count > 0 },
                { RadarContext.Tab.DynamicMines, radar => radar.DynamicMines.Enabled && !radar.DynamicMines.IsLoading.Value },
            };
            foreach (var wait in waits)
            {
                try
                {
                    Assert.DoesNotContain("Refresh error", Logged(text =>
                    {
                        _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(wait.Key)));
                        var radar = _start.Form<RadarContext>(FormType.RadarForm);
                        _start.WaitFor(() => wait.Value(radar), "the radar's " + wait.Key);
                    }));
                }
                finally
                {
                    _start.CloseAll();
                }
            }
        }
    }
}
#endif
