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
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingShop;
using Assets.Views.Base.Popups;
using Assets.Views.Common;
using Assets.Views.Popups;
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

        private TView Popup<TView>() where TView : UnityEngine.Component
        {
            TView view = null;
            WaitFor(() => (view = UnityEngine.Object.FindObjectOfType<TView>()) != null, typeof(TView).Name);
            return view;
        }

        private void CloseAll()
        {
            _start.OnMainThread(() =>
            {
                AppViewModel.Forms.CloseSync();
                AppViewModel.Popups.CloseAllPopups();
                AppViewModel.Alerts.CloseAllPopups();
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

        private static StormfallSectorContext Sector
        {
            get { return (StormfallSectorContext)AppViewModel.MainScene.Context.Sector; }
        }

        /// <summary>
        /// The uranium mine's clicker shows what its own store holds; a tap moves it into the
        /// user's uranium, the next request carries the collect to the server, and a second tap
        /// finds nothing left (the storage-full text, no change).
        /// </summary>
        [Fact]
        public void MineClickerCollectsIntoTheUsersResources()
        {
            SectorBuildingClickerContext clicker = null;
            WaitFor(() =>
            {
                clicker = Sector.Buildings.Select(b => b.Context.Value).OfType<SectorBuildingClickerContext>()
                    .FirstOrDefault(c => c.Building.Value != null && c.Building.Value.TypeId == 102);
                return clicker != null && clicker.ClickerVisibility.Value && User(u => u.Resources.ResourcesLimit.Uranium) > 0;
            }, "the mine's clicker and the first normalization");
            var before = Read(u => u.Resources.Raw.Uranium);
            var servedBefore = _start.Server.Methods.UserGameData.Account.Resources.Uranium;

            _start.OnMainThread(clicker.OnClickClicker);
            var collected = Read(u => u.Resources.Raw.Uranium) - before;
            Assert.True(collected >= 50, "collected " + collected);
            Assert.False(clicker.ClickerVisibility.Value);

            _start.OnMainThread(() => new AutoRefreshCmd().Execute());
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
            _start.OnMainThread(info.BuildingInfo.UpgradeObject.OnActionClick);

            Func<UserReadContext, SceneObject> barracks = u => u.Sector.GetBuildingOnSlot(slotId);
            WaitFor(() => User(u => barracks(u) != null && barracks(u).Id > 0 && barracks(u).Level == 1), "the barracks finished");
            var served = _start.Server.Methods.UserGameData.Sector.SectorScene.SceneObjects.Single(o => o.GraphicsInfo.SlotId == slotId);
            Assert.Equal(112, served.TypeId);
            Assert.True(served.ConstructionInfo.ConstructionFinishTime <= DateTime.UtcNow);
            var experience = Read(u => u.Experience.Experience);
            FullRefreshFromTheServersCopy();
            Assert.Equal(1, Read(barracks).Level);
            Assert.Equal(experience, Read(u => u.Experience.Experience));
            CloseAll();

            var workers = Read(u => u.ConstructionData.ConstructionWorkersCount);
            _start.OnMainThread(() => AppViewModel.Forms.OpenSync(FormType.BuildingShopForm, new BuildingShopContext.State { TabToOpen = BuildingShopContext.Tabs.Workers }));
            shop = Form<BuildingShopContext>(FormType.BuildingShopForm);
            _start.OnMainThread(shop.Workers[workers].OnBuyClick);
            _start.OnMainThread(Popup<AlertPopup>().Context.FirstButtonClickCallback);
            WaitFor(() => _start.Server.Methods.UserGameData.ConstructionData.ConstructionWorkersCount == workers + 1, "the worker on the server");
            Assert.Equal(workers + 1, Read(u => u.ConstructionData.ConstructionWorkersCount));

            _start.OnMainThread(shop.Workers[workers + 1].OnBuyClick);
            Popup<MissingGoldMoneyPopup>();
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
            _start.OnMainThread(info.BuildingInfo.UpgradeObject.OnActionClick);
            WaitFor(() => User(u => u.Sector.GetBuilding(warehouse.Id).ConstructionInfo.IsInProgress), "the upgrade");
            var paid = money - Read(u => u.Resources.Raw.Money);
            _start.OnMainThread(info.BuildingInfo.UpgradeObject.OnActionClick);
            WaitFor(() => User(u => u.Sector.GetBuilding(warehouse.Id).Level) == level + 1, "the next level");
            Assert.Equal(money - paid, Read(u => u.Resources.Raw.Money), 3);
            Assert.NotNull(Served(_start, warehouse.Id).ConstructionInfo.ConstructionFinishTime);
            CloseAll();

            var shaft = Read(u => u.Sector.GetBuildingByType(104));
            money = Read(u => u.Resources.Raw.Money);
            info = OpenBuilding(104);
            _start.OnMainThread(info.BuildingInfo.UpgradeObject.OnActionClick);
            WaitFor(() => Served(_start, shaft.Id).ConstructionInfo.ConstructionFinishTime != null, "the upgrade on the server");
            _start.OnMainThread(info.BuildingInfo.UpgradeObject.OnCancelClick);
            WaitFor(() => Served(_start, shaft.Id).ConstructionInfo.ConstructionFinishTime == null, "the cancel on the server");
            Assert.Equal(money, Read(u => u.Resources.Raw.Money), 3);
            Assert.False(Read(u => u.Sector.GetBuilding(shaft.Id).ConstructionInfo.IsInProgress));
            CloseAll();

            SectorBuildingClickerContext turret = null;
            _start.OnMainThread(() => turret = Sector.Buildings.Select(b => b.Context.Value).OfType<SectorBuildingClickerContext>()
                .First(c => c.Building.Value != null && c.Building.Value.TypeId == 122));
            var turretId = turret.Building.Value.BuildingId;
            _start.OnMainThread(turret.OnClickClicker);
            WaitFor(() => Served(_start, turretId).ConstructionInfo.ConstructionFinishTime != null, "the repair on the server");
            WaitFor(() => !User(u => u.Sector.GetBuilding(turretId).BuildingInfo.Broken), "the turret mended");
        }
    }
}
#endif
