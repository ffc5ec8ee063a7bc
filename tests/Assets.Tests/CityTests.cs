#if WEB_IN_BUILD
using System;
using System.Linq;
using System.Threading;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Normalization;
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
using Assets.ViewModel.Forms.HospitalForm;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Forms.UnitShop;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Popups;
using Assets.Views.Common;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Stormfall.Controls.MainScene.Sector;
using Xunit;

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
            WaitForTheFirstNormalization();
            // A tutorial running (the new user's intro) closes the forms it does not lead to: the
            // user skips it, as its popup's skip button does.
            _start.OnMainThread(() => AppViewModel.MainScene.Context.Wizard.SkipWizard());
        }

        /// <summary>
        /// On the main thread only (as in WaitFor's condition).
        /// </summary>
        private static T User<T>(Func<UserReadContext, T> read)
        {
            using (var user = AppModel.ReadUser())
                return read(user);
        }

        private T Read<T>(Func<UserReadContext, T> read)
        {
            T value = default(T);
            _start.OnMainThread(() => value = User(read));
            return value;
        }

        private void WaitFor(Func<bool> done, string what)
        {
            for (var i = 0; i < 200; i++)
            {
                var ok = false;
                _start.OnMainThread(() => ok = done());
                if (ok)
                    return;
                Thread.Sleep(50);
            }
            Assert.Fail("timed out waiting for " + what);
        }

        /// <summary>
        /// The context of the form on top once it is the one asked for (forms open on the next
        /// frame).
        /// </summary>
        private TContext Form<TContext>(FormType type) where TContext : IContext, new()
        {
            WaitFor(() => AppViewModel.Forms.CurrentForm != null && AppViewModel.Forms.CurrentForm.Type == type, type.ToString());
            TContext context = default(TContext);
            _start.OnMainThread(() => context = ((BaseView<TContext>)AppViewModel.Forms.CurrentForm).Context);
            return context;
        }

        /// <summary>
        /// The context of the popup shown on top of its kind (popups open on the next frame).
        /// </summary>
        private TContext Popup<TContext>(Func<TContext, bool> which = null) where TContext : class, IContext
        {
            TContext context = null;
            WaitFor(() => (context = UnityEngine.Object.FindObjectsOfType<BaseView>().Where(v => v.gameObject.activeInHierarchy)
                .Select(v => v.Context).OfType<TContext>().FirstOrDefault(c => which == null || which(c))) != null, typeof(TContext).Name);
            return context;
        }

        private void CloseAll()
        {
            _start.OnMainThread(() =>
            {
                AppViewModel.Forms.CloseSync();
                AppViewModel.Popups.CloseAllPopups();
                AppViewModel.Alerts.CloseAllPopups();
                AppViewModel.ErrorAlerts.CloseAllPopups();
            });
        }

        /// <summary>
        /// The server's copy as the wire carries it, loaded as a full refresh loads it: the client
        /// normalizes from the copy's time.
        /// </summary>
        private void FullRefreshFromTheServersCopy()
        {
            var copy = Json2.DeserializeStr<UserGameData>(Json2.SerializeStr(_start.Server.Methods.UserGameData));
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
            WaitFor(() => User(u => u.Resources.ResourcesLimit.Money) > 0, "the first normalization");
        }

        /// <summary>
        /// The build or upgrade button, once the form shows it.
        /// </summary>
        private void Build(UpgradeObjectContext building)
        {
            WaitFor(() => building.ActionButtonVisibility.Value, "the build button");
            _start.OnMainThread(building.OnActionClick);
        }

        /// <summary>
        /// The next request, as the user thread sends it on its time.
        /// </summary>
        private void Refresh()
        {
            _start.OnMainThread(() => new AutoRefreshCmd().Execute());
        }

        private static StormfallSectorContext Sector
        {
            get { return (StormfallSectorContext)AppViewModel.MainScene.Context.Sector; }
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
            WaitFor(() =>
            {
                clicker = Sector.Buildings.Select(b => b.Context.Value).OfType<SectorBuildingClickerContext>()
                    .FirstOrDefault(c => c.Building.Value != null && c.Building.Value.TypeId == 102);
                return clicker != null && clicker.ClickerVisibility.Value;
            }, "the mine's clicker");
            var before = Read(u => u.Resources.Raw.Uranium);
            var servedBefore = _start.Server.Methods.UserGameData.Account.Resources.Uranium;

            _start.OnMainThread(clicker.OnClickClicker);
            var collected = Read(u => u.Resources.Raw.Uranium) - before;
            Assert.True(collected >= 50, "collected " + collected);
            Assert.False(clicker.ClickerVisibility.Value);

            Refresh();
            WaitFor(() => _start.Server.Methods.UserGameData.Account.Resources.Uranium > servedBefore, "the collect on the server");
            Assert.Equal(servedBefore + collected, _start.Server.Methods.UserGameData.Account.Resources.Uranium, 3);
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
            var shop = Form<BuildingShopContext>(FormType.BuildingShopForm);
            _start.OnMainThread(shop.RegularBuildings.First(i => i.Type.Id == 112).OnOpenCallback);
            var info = Form<BuildingInfoContext>(FormType.BuildingInfoForm);
            Build(info.BuildingInfo.UpgradeObject);

            Func<UserReadContext, SceneObject> barracks = u => u.Sector.GetBuildingOnSlot(slotId);
            WaitFor(() => User(u => barracks(u) != null && barracks(u).Id > 0 && barracks(u).Level == 1), "the barracks finished");
            var served = _start.Server.Methods.UserGameData.Sector.SectorScene.SceneObjects.Single(o => o.GraphicsInfo.SlotId == slotId);
            Assert.Equal(112, served.TypeId);
            Refresh();
            WaitFor(() => served.ConstructionInfo.Level == 1 && served.ConstructionInfo.ConstructionFinishTime == null, "the barracks finished on the server");
            var experience = Read(u => u.Experience.Experience);
            FullRefreshFromTheServersCopy();
            Assert.Equal(1, Read(barracks).Level);
            Assert.Equal(experience, Read(u => u.Experience.Experience));

            var workers = Read(u => u.ConstructionData.ConstructionWorkersCount);
            CloseAll();
            _start.OnMainThread(() => AppViewModel.Forms.OpenSync(FormType.BuildingShopForm, new BuildingShopContext.State { TabToOpen = BuildingShopContext.Tabs.Workers }));
            shop = Form<BuildingShopContext>(FormType.BuildingShopForm);
            _start.OnMainThread(shop.Workers[workers].OnBuyClick);
            _start.OnMainThread(Popup<AlertPopupContext>().FirstButtonClickCallback);
            WaitFor(() => _start.Server.Methods.UserGameData.ConstructionData.ConstructionWorkersCount == workers + 1, "the worker on the server");
            Assert.Equal(workers + 1, Read(u => u.ConstructionData.ConstructionWorkersCount));

            _start.OnMainThread(shop.Workers[workers + 1].OnBuyClick);
            Popup<MissingGoldMoneyContext>();
            Assert.Equal(workers + 1, Read(u => u.ConstructionData.ConstructionWorkersCount));
            CloseAll();
        }

        private BuildingInfoContext OpenBuilding(int typeId)
        {
            _start.OnMainThread(() => Sector.Buildings.Select(b => b.Context.Value)
                .First(c => c.Building.Value != null && c.Building.Value.TypeId == typeId).Click());
            return Form<BuildingInfoContext>(FormType.BuildingInfoForm);
        }

        private static SceneObject Served(StartFixture start, long id)
        {
            return start.Server.Methods.UserGameData.Sector.SectorScene.SceneObjects.Single(o => o.Id == id);
        }

        /// <summary>
        /// The warehouse's info form upgrades it (a second tap while it is building sends nothing)
        /// and it reaches the next level at its time; the titanium shaft's upgrade is cancelled and
        /// its price comes back; the broken turret's clicker repairs it.
        /// </summary>
        [Fact]
        public void WarehouseUpgradedShaftUpgradeCancelledTurretRepaired()
        {
            var warehouse = Read(u => u.Sector.GetBuildingByType(108));
            var level = Read(u => warehouse.Level);
            var money = Read(u => u.Resources.Raw.Money);
            var info = OpenBuilding(108);
            Build(info.BuildingInfo.UpgradeObject);
            WaitFor(() => User(u => u.Sector.GetBuilding(warehouse.Id).ConstructionInfo.IsInProgress), "the upgrade");
            var paid = money - Read(u => u.Resources.Raw.Money);
            _start.OnMainThread(info.BuildingInfo.UpgradeObject.OnActionClick);
            WaitFor(() => User(u => u.Sector.GetBuilding(warehouse.Id).Level) == level + 1, "the next level");
            Assert.InRange(money - paid - Read(u => u.Resources.Raw.Money), -1, 0);
            Refresh();
            WaitFor(() => Served(_start, warehouse.Id).ConstructionInfo.Level == level + 1, "the next level on the server");
            CloseAll();

            var shaft = Read(u => u.Sector.GetBuildingByType(104));
            money = Read(u => u.Resources.Raw.Money);
            info = OpenBuilding(104);
            Build(info.BuildingInfo.UpgradeObject);
            WaitFor(() => Served(_start, shaft.Id).ConstructionInfo.ConstructionFinishTime != null, "the upgrade on the server");
            _start.OnMainThread(info.BuildingInfo.UpgradeObject.OnCancelClick);
            WaitFor(() => Served(_start, shaft.Id).ConstructionInfo.ConstructionFinishTime == null, "the cancel on the server");
            Assert.InRange(money - Read(u => u.Resources.Raw.Money), -1, 0);
            Assert.False(Read(u => u.Sector.GetBuilding(shaft.Id).ConstructionInfo.IsInProgress));
            CloseAll();

            SectorBuildingClickerContext turret = null;
            _start.OnMainThread(() => turret = Sector.Buildings.Select(b => b.Context.Value).OfType<SectorBuildingClickerContext>()
                .First(c => c.Building.Value != null && c.Building.Value.TypeId == 122));
            var turretId = turret.Building.Value.BuildingId;
            _start.OnMainThread(turret.OnClickClicker);
            WaitFor(() => Served(_start, turretId).ConstructionInfo.ConstructionFinishTime != null, "the repair on the server");
            WaitFor(() => !User(u => u.Sector.GetBuilding(turretId).BuildingInfo.Broken), "the turret mended");
            Refresh();
            WaitFor(() => !Served(_start, turretId).BuildingInfo.Broken, "the turret mended on the server");
        }

        private BunkerContext OpenBunker(BunkerContext.Tab tab)
        {
            _start.OnMainThread(() => Sector.Bunker.Context.Value.Click());
            var bunker = Form<BunkerContext>(FormType.BunkerForm);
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
            WaitFor(() => boostOpened && AppViewModel.Forms.CurrentForm == null, "the boost form to close");
            _start.OnMainThread(() => AppViewModel.Forms.OnFormStateChanged -= seen);

            var id = Read(u => u.Sector.GetBuildingByType(150).Id);
            bunker = OpenBunker(BunkerContext.Tab.BuildingInfo);
            Build(bunker.BuildingInfo.UpgradeObject);
            WaitFor(() => Served(_start, id).ConstructionInfo.ConstructionFinishTime != null, "the upgrade on the server");
            var finish = Served(_start, id).ConstructionInfo.ConstructionFinishTime.Value;
            var items = Read(u => u.BlackMarket.GetItemsCount(302));

            _start.OnMainThread(bunker.BuildingInfo.UpgradeObject.OnBoostClick);
            var boost = Form<BoostContext>(FormType.BoostForm);
            WaitFor(() => boost.Boosts.Count > 0, "the owned boost items");
            _start.OnMainThread(boost.Boosts.First().OnUseItem);
            WaitFor(() => Served(_start, id).ConstructionInfo.ConstructionFinishTime < finish, "the boost on the server");
            Assert.Equal(finish.AddMinutes(-5), Served(_start, id).ConstructionInfo.ConstructionFinishTime);
            Assert.Equal(finish.AddMinutes(-5), Read(u => u.Sector.GetBuilding(id).ConstructionInfo.ConstructionFinishTime));
            Assert.Equal(items - 1, Read(u => u.BlackMarket.GetItemsCount(302)));

            WaitFor(() => boost.FreeBoost.Value, "the free boost for the last minutes");
            _start.OnMainThread(boost.OnBoost);
            WaitFor(() => User(u => u.Sector.GetBuilding(id).Level) == 2, "the upgrade finished");
            Refresh();
            WaitFor(() => Served(_start, id).ConstructionInfo.Level == 2, "the upgrade finished on the server");
            CloseAll();
        }

        private static long Infantry(UserReadContext user)
        {
            long count;
            return user.Troops.Get().CountByType.TryGetValue(1, out count) ? count : 0;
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
            var troops = Read(Infantry);
            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopContext.State()));
            var shop = Form<UnitShopContext>(FormType.UnitShopForm);
            WaitFor(() => shop.Infantry.Collection.Any(i => i.Type.Value.Id == 1), "the infantry in the shop");
            _start.OnMainThread(() => shop.Infantry.Collection.First(i => i.Type.Value.Id == 1).OnOpenCallback());
            var unit = Form<UnitInfoContext>(FormType.UnitInfoForm);
            _start.OnMainThread(() => unit.DefaultContext.InputSelectorValue.Set(2));
            _start.OnMainThread(unit.DefaultContext.StartTrainingUnits);
            // The city earns no credits an hour: the upkeep warning asks, the user goes on.
            _start.OnMainThread(Popup<ConsumptionPerHourExceedPopupContext>().OnOkClick);
            WaitFor(() => User(Infantry) == troops + 2, "two infantry trained");
            Assert.Single(_start.Server.Methods.UserGameData.TroopsData.TroopsFactory.Orders, o => o.TypeId == 1 && o.TotalCount == 2);

            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
            {
                OwnerId = AppModel.UserId, TargetId = AppModel.UserId, FilterCategory = TroopsFilterCategories.ThisUserAll
            }));
            var info = Form<TroopsInfoContext>(FormType.TroopsInfo);
            WaitFor(() => info.TroopsInfo.TotalTroopsAmount == User(Infantry), "the troops' info");

            _start.OnMainThread(() => Sector.Clickers.OnBunkerClick());
            var bunker = Form<BunkerContext>(FormType.BunkerForm);
            WaitFor(() => bunker.TabIndex.Value == (int)BunkerContext.Tab.TroopsInfo && bunker.TitleText.Value == "Bunker", "the bunker's troops");
            CloseAll();

            var served = _start.Server.Methods.UserGameData.TroopsData;
            Refresh();
            WaitFor(() => !served.TroopsFactory.Orders.Any(), "the training finished on the server");
            var freeLosses = served.FreeTroopsLosses.Sum(l => l.Losses.CountByType.Values.Sum());
            var servedTroops = served.Troops.CountByType[1];
            var gold = Read(u => u.Resources.Raw.GoldMoney);
            troops = Read(Infantry);
            _start.OnMainThread(() => Sector.Hospital.Context.Value.Click());
            var hospital = Form<HospitalFormContext>(FormType.HospitalForm);
            WaitFor(() => hospital.Hospital.HospitalItems.Count == 2, "the free and paid losses");
            _start.OnMainThread(hospital.Hospital.OnRessurectLosses);
            _start.OnMainThread(() => { });
            Assert.Equal(troops, Read(Infantry));

            var free = hospital.Hospital.HospitalItems.First(i => i.IsFree.Value);
            var paid = hospital.Hospital.HospitalItems.First(i => !i.IsFree.Value);
            _start.OnMainThread(() => free.InputSelectorValue.Set(free.MaxUnitQuantity.Value));
            _start.OnMainThread(() => paid.InputSelectorValue.Set(2));
            _start.OnMainThread(hospital.Hospital.OnRessurectLosses);
            _start.OnMainThread(Popup<PurchaseConfirmationContext>().OnClick);
            WaitFor(() => User(Infantry) == troops + freeLosses + 2, "the losses healed");
            WaitFor(() => served.Troops.CountByType[1] == servedTroops + freeLosses + 2, "the losses healed on the server");
            Assert.Equal(gold - 2 * 2, Read(u => u.Resources.Raw.GoldMoney), 3);
            CloseAll();
        }

        private void OpenFromSector(int typeId)
        {
            _start.OnMainThread(() => Sector.Buildings.Concat(new[] { Sector.ResearchCenter }).Select(b => b.Context.Value)
                .First(c => c.Building.Value != null && c.Building.Value.TypeId == typeId).Click());
        }

        /// <summary>
        /// The research centre's tree opens the technology, whose research finishes at its time (a
        /// second tap while it runs sends nothing); the obelisk improves a skill with a free point
        /// and takes a point back from another for gold; the bioreactor starts a timed conversion.
        /// </summary>
        [Fact]
        public void TechnologyResearchedSkillImprovedPointDiscardedConversionStarted()
        {
            Func<UserGameData, SceneObject> served = data =>
                data.TechnologyCenter.ReasearchedTechnologies.Single(t => t.TypeId == 1058);
            var level = Read(u => u.Technologies[1058].Level);
            OpenFromSector(127);
            var centre = Form<ScientificCenterContext>(FormType.ScientificCenterForm);
            WaitFor(() => centre.TechTree.TechTreeRows.Count > 0, "the technology tree");
            _start.OnMainThread(centre.TechTree.TechTreeRows[0].First.OnOpenCallback);
            var tech = Form<TechInfoContext>(FormType.TechInfoForm);
            _start.OnMainThread(tech.OnBuyClick);
            WaitFor(() => served(_start.Server.Methods.UserGameData).ConstructionInfo.ConstructionFinishTime != null, "the research on the server");
            _start.OnMainThread(tech.OnBuyClick);
            WaitFor(() => User(u => u.Technologies[1058].Level) == level + 1, "the research finished");
            Refresh();
            WaitFor(() => served(_start.Server.Methods.UserGameData).ConstructionInfo.Level == level + 1, "the research finished on the server");
            Assert.Null(served(_start.Server.Methods.UserGameData).ConstructionInfo.ConstructionFinishTime);
            CloseAll();

            var skills = _start.Server.Methods.UserGameData.SkillData;
            var points = skills.SkillPoints;
            OpenFromSector(144);
            var obelisk = Form<ObeliskContext>(FormType.ObeliskForm);
            WaitFor(() => obelisk.SkillTreeRows.Count > 0, "the skill tree");
            _start.OnMainThread(obelisk.SkillTreeRows[0].Second.OnOpenCallback);
            // The skill popup's context is internal: its button's binding calls OnClick by name.
            var skillInfo = Popup<IContext>(c => c.GetType().Name == "SkillInfoPopupContext");
            _start.OnMainThread(() => skillInfo.GetType().GetMethod("OnClick").Invoke(skillInfo, null));
            WaitFor(() => skills.Skills.Any(k => k.TypeId == 2 && k.ConstructionInfo.ConstructionFinishTime != null), "the skill on the server");
            Assert.Equal(points - 1, skills.SkillPoints);

            var gold = Read(u => u.Resources.Raw.GoldMoney);
            _start.OnMainThread(obelisk.OnChange);
            _start.OnMainThread(obelisk.SkillTreeRows[0].First.OnDiscard);
            _start.OnMainThread(obelisk.OnApply);
            _start.OnMainThread(Popup<PurchaseConfirmationContext>().OnClick);
            WaitFor(() => skills.SkillPoints == points, "the point back on the server");
            Assert.Equal(0, skills.Skills.Single(k => k.TypeId == 1).ConstructionInfo.Level);
            Assert.Equal(gold - 10, Read(u => u.Resources.Raw.GoldMoney), 3);
            CloseAll();

            OpenFromSector(149);
            var bioreactor = Form<BioreactorContext>(FormType.BioreactorForm);
            WaitFor(() => bioreactor.Items.Count > 0, "the timed conversions");
            _start.OnMainThread(bioreactor.Items[0].OnDonateClick);
            _start.OnMainThread(Popup<MissingGoldMoneyContext>().OnClick);
            WaitFor(() => _start.Server.Methods.UserGameData.ResourcesConversionData.CurrentJob != null, "the conversion on the server");
            Assert.NotNull(Read(u => u.ResourcesConversion.CurrentJob));
            CloseAll();
        }
    }
}
#endif
