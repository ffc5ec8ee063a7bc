#if WEB_IN_BUILD
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Gameplay.Units.States;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.AllianceCity;
using Assets.ViewModel.Base.Forms.Emitters;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Stormfall.Forms.Embassy;
using Assets.Views.Base.Popups;
using Assets.Views.Popups;
using Xunit;
using static Assets.Tests.StartFixture;

namespace Assets.Tests
{
    /// <summary>
    /// The alliance's city and towers as a user taps through them, each as a new game's user:
    /// the leader of a new alliance builds, upgrades, boosts, renames and moves its city; a recruit
    /// of the stand-in's alliance meets the city's permission checks; a member opens its towers.
    /// </summary>
    [Collection("Start")]
    public class AllianceCityTests
    {
        // The stand-in's alliance and its first tower (ServerData.json)
        private const long Wolves = 1;
        private const long NorthRelay = 8001;

        private readonly StartFixture _start;

        public AllianceCityTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// The leader of a new alliance: the embassy's create button → a place on the map → its
        /// popup → its question's yes builds the city there, which its answer tells; the level's
        /// cash it lacks is bought for gold and its upgrade takes it; the boost finishes it; the
        /// rename charges its price; the next level's cash is bought with its upgrade at once
        /// (within the alliance refresh's 30 seconds), which ends at its time; the move with the
        /// city teleport item puts the city on another place (city, cash, gold, item and note on
        /// both sides).
        /// </summary>
        [Fact]
        public void LeaderBuildsUpgradesBoostsRenamesAndMovesTheCity()
        {
            _start.AsNewUser(() =>
            {
                long allianceId = _start.EnsureAlliance("City Builders");
                var served = _start.Server.Methods.HeldAlliance(allianceId);

                // Build: the embassy's button opens the map's city places
                _start.OnMainThread(() => Menu().OnShowAllianceClick());
                _start.WaitFor(() => Form<EmbassyContext>()?.AllianceInfoTab.AllianceCityInfo.ShowAllianceCityButton.Value == true, "the build button");
                _start.OnMainThread(() => Form<EmbassyContext>().AllianceInfoTab.OnBuildAllianceCityClick());
                MapPos built = Place(pos => true);
                _start.WaitFor(() => Opened<GlobalMapAllianceCityPlacePopup>() != null, "the place's popup");
                _start.OnMainThread(() => Opened<GlobalMapAllianceCityPlacePopup>().Context.OnClick());
                _start.WaitFor(() => Opened<Assets.Views.Base.Popups.AlertPopup>() != null, "the build question");
                Assert.EndsWith("?", _start.OnMainThread(() => Opened<Assets.Views.Base.Popups.AlertPopup>().Context.Message.Value));
                _start.OnMainThread(() => Opened<Assets.Views.Base.Popups.AlertPopup>().Context.FirstButtonClickCallback());
                _start.WaitFor(() => User(u => u.Alliance.City.HasAllianceCity && built.Equals(u.Alliance.City.MapPos)), "the city");
                _start.WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the build's answer");
                Assert.DoesNotContain("?", _start.OnMainThread(() => Opened<Assets.Views.Base.Popups.AlertPopup>().Context.Message.Value));
                Assert.Equal(built, served.City.GameData.MapPos);
                Assert.Equal(served.City.Id, served.Data.AllianceCityData.AllianceCityId);
                Assert.Equal(built, _start.OnMainThread(() => AppModel.LocationNotes[served.City.Id].MapPos));
                _start.CloseAll();

                // Upgrade: the new city has no cash; the next level's is bought for gold, then the
                // upgrade takes it
                var city = OpenCity();
                _start.OnMainThread(city.OnGetMoreCash);
                _start.WaitFor(() => Opened<PurchaseAllianceCashPopup>() != null, "the cash to buy");
                _start.OnMainThread(() => Opened<PurchaseAllianceCashPopup>().Context.OnPurchase());
                _start.WaitFor(() => Opened<PurchaseConfirmationPopup>() != null, "the purchase confirmation");
                _start.OnMainThread(() => Opened<PurchaseConfirmationPopup>().Context.OnClick());
                _start.WaitFor(() => User(u => u.Alliance.City.Resources.Cash) == 1000, "the cash bought");
                Assert.Equal(1000, served.Data.AllianceCityData.Resources.Cash);
                AssertGold();
                _start.OnMainThread(city.OnUpgrade);
                _start.WaitFor(() => User(u => u.Alliance.City.IsAllianceCityUpgrading), "the upgrade");
                Assert.True(served.Data.AllianceCityData.AllianceCityUpgrading);
                Assert.Equal(0, served.Data.AllianceCityData.Resources.Cash);
                Assert.Equal(0, _start.ReadUser(u => u.Alliance.City.Resources.Cash));
                AssertGold();

                // Boost: the upgrade ends now for gold
                _start.OnMainThread(city.OnBoostClick);
                _start.WaitFor(() => Opened<PurchaseConfirmationPopup>() != null, "the boost's confirmation");
                _start.OnMainThread(() => Opened<PurchaseConfirmationPopup>().Context.OnClick());
                _start.WaitFor(() => User(u => u.Alliance.City.Level == 2 && !u.Alliance.City.IsAllianceCityUpgrading), "the boosted level");
                Assert.Equal(2, served.City.GameData.AllianceCityData.Level);
                Assert.Equal(2, served.CityNote.CityInfo.Level);
                AssertGold();

                // Rename
                _start.OnMainThread(city.OnChangeName);
                _start.WaitFor(() => Opened<ChangeAllianceCityNamePopup>() != null, "the rename popup");
                _start.OnMainThread(() =>
                {
                    Opened<ChangeAllianceCityNamePopup>().Context.NewName.Set("Builders Keep");
                    Opened<ChangeAllianceCityNamePopup>().Context.OnRename();
                });
                _start.WaitFor(() => User(u => u.Alliance.City.Name) == "Builders Keep" && served.CityNote.Name == "Builders Keep", "the new name");
                Assert.Equal("Builders Keep", served.City.GameData.Name);
                AssertGold();

                // The next upgrade: its cash bought with it at once; it ends at its time, which the
                // move's request finds
                _start.OnMainThread(city.OnUpgrade);
                _start.WaitFor(() => Opened<PurchaseAllianceCashPopup>()?.Context.CanUpgrade.Value == true, "the cash with the upgrade");
                _start.OnMainThread(() => Opened<PurchaseAllianceCashPopup>().Context.OnPurchase());
                _start.WaitFor(() => Opened<PurchaseConfirmationPopup>() != null, "the purchase confirmation");
                _start.OnMainThread(() => Opened<PurchaseConfirmationPopup>().Context.OnClick());
                _start.WaitFor(() => User(u => u.Alliance.City.IsAllianceCityUpgrading), "the next upgrade");
                Assert.True(served.Data.AllianceCityData.AllianceCityUpgrading);
                AssertGold();
                DateTime finish = _start.ReadUser(u => u.Alliance.City.UpgradeFinishTime.Value);
                _start.WaitFor(() => DateTime.UtcNow > finish, "the upgrade's time");

                // Move: the city tab's move → another place → its popup → the teleport popup
                int items = _start.ReadUser(u => u.BlackMarket.GetItemsCount((int)BlackMarketItemId.CityTeleporting));
                _start.OnMainThread(city.OnMoveCity);
                MapPos moved = Place(pos => pos.GetDistance(built) > 10);
                _start.WaitFor(() => Opened<GlobalMapAllianceCityPlacePopup>() != null, "the place's popup");
                _start.OnMainThread(() => Opened<GlobalMapAllianceCityPlacePopup>().Context.OnClick());
                _start.WaitFor(() => Opened<AllianceCityTeleportPopup>() != null, "the teleport popup");
                _start.OnMainThread(() => Opened<AllianceCityTeleportPopup>().Context.OnMove());
                _start.WaitFor(() => User(u => moved.Equals(u.Alliance.City.MapPos)), "the moved city");
                Assert.Equal(moved, served.City.GameData.MapPos);
                Assert.Equal(moved, served.CityNote.MapPos);
                _start.WaitFor(() => User(u => u.Alliance.City.Level == 3 && !u.Alliance.City.IsAllianceCityUpgrading), "the upgrade ended");
                Assert.Equal(3, served.City.GameData.AllianceCityData.Level);
                Assert.False(served.Data.AllianceCityData.AllianceCityUpgrading);
                Assert.Equal(items - 1, _start.ReadUser(u => u.BlackMarket.GetItemsCount((int)BlackMarketItemId.CityTeleporting)));
                Assert.Equal(items - 1, _start.Served.BlackMarketData.BlackMarketItems.Count(i => i.Id == BlackMarketItemId.CityTeleporting));
                Assert.Null(_start.OnMainThread(() => AppViewModel.MainScene.Context.GlobalMap.AllianceCityState.Value));
            });
        }

        /// <summary>
        /// A recruit of the stand-in's alliance in its city: the upgrade offers only the cash (no
        /// upgrade), and the rename is refused by the program's permission check before anything
        /// is sent.
        /// </summary>
        [Fact]
        public void RecruitIsRefusedByTheCitysPermissionCheck()
        {
            _start.AsNewUser(() =>
            {
                _start.JoinOpenAlliance(Wolves);
                _start.WaitFor(() => User(u => u.Alliance.City.HasAllianceCity), "the alliance's city");
                var city = OpenCity();
                _start.OnMainThread(city.OnUpgrade);
                _start.WaitFor(() => Opened<PurchaseAllianceCashPopup>() != null, "the cash purchase");
                Assert.False(_start.OnMainThread(() => Opened<PurchaseAllianceCashPopup>().Context.CanUpgrade.Value));

                double gold = _start.Served.Account.Resources.GoldMoney;
                _start.OnMainThread(() =>
                {
                    AppViewModel.Popups.CloseAllPopups();
                    city.OnChangeName();
                });
                _start.WaitFor(() => Opened<ChangeAllianceCityNamePopup>() != null, "the rename popup");
                _start.OnMainThread(() =>
                {
                    Opened<ChangeAllianceCityNamePopup>().Context.NewName.Set("Wolfden");
                    Opened<ChangeAllianceCityNamePopup>().Context.OnRename();
                });
                _start.WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the refusal");
                Assert.Equal("Wolfhold", _start.ReadUser(u => u.Alliance.City.Name));
                Assert.Equal("Wolfhold", _start.Server.Methods.HeldAlliance(Wolves).City.GameData.Name);
                Assert.Equal(gold, _start.Served.Account.Resources.GoldMoney);
                Assert.False(_start.Server.Methods.HeldAlliance(Wolves).Data.AllianceCityData.AllianceCityUpgrading);
            });
        }

        /// <summary>
        /// A member of the stand-in's alliance: the embassy's emitters list shows its towers with
        /// their tower data; a tower opens its info form with both tabs, and a new member's
        /// contribution to it is refused by the program's own membership-age rule; a member of 7
        /// days (aged on both copies) sends it: the user's resources and the tower's reserves
        /// move by it on both sides.
        /// </summary>
        [Fact]
        public void MemberOpensATowerFromTheEmittersList()
        {
            _start.AsNewUser(() =>
            {
                _start.JoinOpenAlliance(Wolves);
                EmbassyContext embassy = null;
                EmittersListItemContext tower = null;
                _start.OnMainThread(() => Menu().OnShowAllianceClick());
                _start.WaitFor(() => (embassy = Form<EmbassyContext>()) != null && embassy.TabIndex.Value == (int)EmbassyContext.Tab.AllianceInfo, "the alliance's info");
                _start.OnMainThread(embassy.AllianceInfoTab.OnEmittersOpen);
                _start.WaitFor(() => Form<StormfallAllianceEmittersContext>()?.ShowList.Value == true
                    && (tower = Form<StormfallAllianceEmittersContext>().Emitters.FirstOrDefault(e => e.Title.Value.StartsWith("North relay"))) != null, "the towers");
                Assert.Equal(2, _start.OnMainThread(() => Form<StormfallAllianceEmittersContext>().Emitters.Count));
                Assert.Equal(200, tower.AntigenTotal.Value);

                _start.OnMainThread(tower.OnClick);
                EmitterInfoContext info = null;
                _start.WaitFor(() => (info = Form<EmitterInfoContext>()) != null && info.TitleText.Value == "North relay", "the tower's form");
                Assert.False(string.IsNullOrEmpty(info.EmitterInfoTabContext.Level.Value));
                Assert.False(info.EmitterInfoTabContext.IsMaxLevel.Value);
                _start.OnMainThread(() => info.Tabs.Index = (int)EmitterInfoContext.Tab.Units);
                _start.WaitFor(() => info.Tabs.Index == (int)EmitterInfoContext.Tab.Units, "the tower's units");

                var resources = _start.ReadUser(u => u.Resources.Raw.Money);
                _start.OnMainThread(info.EmitterInfoTabContext.OnSendResources);
                _start.WaitFor(() => Opened<PurchaseConfirmationPopup>() != null, "the contribution's confirmation");
                _start.OnMainThread(() => Opened<PurchaseConfirmationPopup>().Context.OnClick());
                _start.WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the refusal");
                Assert.Equal(resources, _start.ReadUser(u => u.Resources.Raw.Money));
                Assert.Equal(resources, _start.Served.Account.Resources.Money);
                // The program's own rule's message (the key is the program's)
                Assert.Equal(_start.OnMainThread(() => Localizer.Instance.Localize("Location_NotEnougimeInAllianceToContributeResources")),
                    _start.OnMainThread(() => Opened<Assets.Views.Base.Popups.AlertPopup>().Context.Message.Value));
                Assert.Contains(NorthRelay, _start.ReadUser(u => u.Locations.CachedLocations.Select(l => l.Id).ToList()));

                // Past its first week
                _start.OnMainThread(() =>
                {
                    AppViewModel.ErrorAlerts.CloseAllPopups();
                    _start.Served.AllianceData.JoinDate = _start.Served.AllianceData.JoinDate.Value.AddDays(-8);
                    using (var user = AppModel.EditUser())
                        user.Alliance.UserJoinDate = user.Alliance.UserJoinDate.Value.AddDays(-8);
                });
                var reserves = _start.Server.Methods.HeldTower(NorthRelay).Resources.Clone();
                _start.OnMainThread(info.EmitterInfoTabContext.OnSendResources);
                _start.WaitFor(() => Opened<PurchaseConfirmationPopup>() != null, "the contribution's confirmation");
                _start.OnMainThread(() => Opened<PurchaseConfirmationPopup>().Context.OnClick());
                _start.WaitFor(() => _start.Served.Account.Resources.Money < resources, "the contribution");
                _start.WaitForEdits();
                var sent = resources - _start.Served.Account.Resources.Money;
                Assert.True(sent > 0);
                Assert.Equal(_start.Served.Account.Resources.Money, _start.ReadUser(u => u.Resources.Raw.Money));
                Assert.Equal(_start.Served.Account.Resources.Uranium, _start.ReadUser(u => u.Resources.Raw.Uranium));
                Assert.Equal(reserves.Money + sent, _start.Server.Methods.HeldTower(NorthRelay).Resources.Money);
                Assert.Equal(_start.Server.Methods.HeldTower(NorthRelay).Resources, _start.ReadUser(u => u.Locations[NorthRelay].GameData.TowerData.Resources));
            });
        }

        /// <summary>
        /// A recruit of the stand-in's alliance loads its city, where one member keeps two units:
        /// the city's troop stats hold that member.
        /// </summary>
        [Fact]
        public void CityWithTwoUnitsOfOneMemberGivesItsTroopStats()
        {
            var units = _start.Server.Methods.HeldAlliance(Wolves).City.GameData.WorldData.Units;
            for (var id = 901; id <= 902; id++)
                units.Add(new Unit { UnitId = id, OwnerUserId = 3, TargetUserId = -7001, StateInTargetSector = new UnitStateInSector(), TroopsPayload = new TroopsPayload { Troops = new Troops(1, 10) } });
            try
            {
                _start.AsNewUser(() =>
                {
                    _start.JoinOpenAlliance(Wolves);
                    _start.WaitFor(() => User(u => u.Alliance.City.UserTroopsStats.ContainsKey(3)), "the member's troop stats");
                });
            }
            finally
            {
                units.RemoveAll(u => u.UnitId > 900);
            }
        }

        /// <summary>
        /// The embassy's city item → the city form's info tab.
        /// </summary>
        private AllianceCityInfoTabContext OpenCity()
        {
            AllianceCityInfoContext city = null;
            _start.OnMainThread(() => Menu().OnShowAllianceClick());
            _start.WaitFor(() => Form<EmbassyContext>()?.AllianceInfoTab.AllianceCityInfo.ShowAllianceCity.Value == true, "the embassy's city");
            _start.OnMainThread(() => Form<EmbassyContext>().AllianceInfoTab.AllianceCityInfo.OnClick());
            _start.WaitFor(() => (city = Form<AllianceCityInfoContext>()) != null && city.AllianceCityInfoTabContext.Name.Value != null, "the city form");
            return city.AllianceCityInfoTabContext;
        }

        /// <summary>
        /// Taps a city place the map shows that the condition takes, and returns its position.
        /// </summary>
        private MapPos Place(Func<MapPos, bool> take)
        {
            GlobalMapAllianceCityPlaceContext place = null;
            var map = _start.OnMainThread(() => AppViewModel.MainScene.Context.GlobalMap);
            _start.WaitFor(() => (place = map.AllianceCityPlaces.Contexts.FirstOrDefault(p => take(p.Position.GetPos()))) != null, "the city places");
            _start.OnMainThread(place.OpenMenu);
            return place.Position.GetPos();
        }

        /// <summary>
        /// The user's gold is the same on both sides.
        /// </summary>
        private void AssertGold()
        {
            _start.WaitForEdits();
            Assert.Equal(_start.Served.Account.Resources.GoldMoney, _start.ReadUser(u => u.Resources.Raw.GoldMoney));
        }
    }
}
#endif
