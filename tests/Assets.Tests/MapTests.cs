#if WEB_IN_BUILD
using System;
using System.Linq;
using System.Reflection;
using Assets.Model;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Login;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Forms.Radar;
using Assets.ViewModel.Forms.SideMissions;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Popups.GlobalMap;
using Assets.Views.Base.Forms;
using Assets.Views.Forms;
using Assets.Views.Popups.GlobalMap;
using Assets.Views.Base.Popups;
using Assets.Views.Base.Controls.MainScene.Map.Towers;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.ViewModel.Common.Contextes.Core;
using Xunit;
using static Assets.Tests.StartFixture;

namespace Assets.Tests
{
    /// <summary>
    /// The world map and its towers mode, teleport, marches, caravans and the command centre, mines,
    /// radar and side missions, from the player's main scene against the stand-in server.
    /// </summary>
    [Collection("Start")]
    public class MapTests
    {
        // One of the stand-in's other users, on the map near the user (ServerData.json). The map
        // lists any user the program knows near the place, the accounts other tests open on this
        // device among them, but the stand-in takes marches only to the places its data holds.
        private const long Northgate = 2;

        private readonly StartFixture _start;

        public MapTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// Bottom menu → map, and the rect around the place it opens on, as the map view's scroll
        /// controller sets it for the part of the map it shows.
        /// </summary>
        private GlobalMapContext OpenMap()
        {
            GlobalMapContext map = null;
            _start.OnMainThread(() =>
            {
                Opened<BottomMenuView>().Context.OnGoToMapClick();
                map = AppViewModel.MainScene.Context.GlobalMap;
                var at = map.CurrentPosition.Value;
                map.CurrentRect.Set(new MapRectStruct { X1 = at.X - 15, Y1 = at.Y - 15, X2 = at.X + 15, Y2 = at.Y + 15 });
            });
            return map;
        }

        /// <summary>
        /// A tap on a free portal on the map → its popup → jump here → teleport with the owned
        /// directed-teleport item: the item is spent and the user's sector stands where the portal
        /// was.
        /// </summary>
        [Fact]
        public void TeleportWithAnOwnedItemMovesTheUserOntoTheFreePortal()
        {
            var map = OpenMap();
            UserNote portal = null;
            int items = 0;
            try
            {
                _start.WaitFor(() => (portal = map.Sectors.Contexts.Select(s => AppModel.UserNotes[s.NoteId]).FirstOrDefault(n => n.MapStateId == MapStateId.InactiveFree)) != null, "a free portal");
                items = _start.ReadUser(u => u.BlackMarket.GetItemsCount((int)BlackMarketItemId.TeleportationItemKm));
                _start.OnMainThread(() => map.Sectors.Contexts.First(s => s.NoteId == portal.Id).OpenMenu());
                _start.WaitFor(() => Opened<GlobalMapTeleportPopup>() != null, "the portal's popup");
                _start.OnMainThread(() => Opened<GlobalMapTeleportPopup>().Context.Click());
                _start.WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.TeleportActionPopup, "the teleport");
                _start.OnMainThread(() => Opened<TeleportActionPopup>().Context.Click());

                _start.WaitFor(() => User(u => portal.MapPos.Equals(u.MapPos) && u.Map.StateId == MapStateId.Active), "the user on the portal");
                Assert.Equal(items - 1, _start.ReadUser(u => u.BlackMarket.GetItemsCount((int)BlackMarketItemId.TeleportationItemKm)));
                Assert.Equal(portal.MapPos, _start.Served.MapPos);
            }
            finally
            {
                _start.CloseAll();
            }
        }

        /// <summary>
        /// Map → another user's sector → its menu → reinforce → send with nothing selected is
        /// refused; three troops → send: the march is kept by the server and shows in the command
        /// centre's moving units, where it is recalled (cancel → yes), turns home (its row reads as
        /// a return) and gives its troops back on the client and on the server.
        /// </summary>
        [Fact]
        public void TroopsSentToAPlaceShowInTheCommandCentreAndAreRecalled()
        {
            var map = OpenMap();
            try
            {
                _start.WaitFor(() => map.Sectors.Contexts.Any(s => s.NoteId == Northgate && AppModel.UserNotes[s.NoteId].MapStateId == MapStateId.Active), "another user's sector");
                _start.OnMainThread(() => map.Sectors.Contexts.First(s => s.NoteId == Northgate).OpenMenu());
                _start.WaitFor(() => Opened<GlobalMapSectorMenuPopup>() != null, "the sector's menu");
                _start.OnMainThread(() => Opened<GlobalMapSectorMenuPopup>().Context.OnReinforcement());
                TroopsSendingContext sending = null;
                _start.WaitFor(() => (sending = Opened<TroopsSendingForm>()?.Context) != null && sending.KindIdFilters.Filters.Count > 0, "the troops' sending");
                Func<Unit> march = () => User(user => user.Units.Get().FirstOrDefault(u => u.TargetUserId == Northgate));
                long troops = _start.ReadUser(u => u.Troops.Get().CountByType.Values.Sum()), served = _start.Served.TroopsData.Troops.CountByType.Values.Sum();

                // Nothing selected: the program refuses with a message and sends nothing.
                _start.OnMainThread(() => sending.OnClickSendTroops());
                _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "the refusal");
                _start.OnMainThread(() =>
                {
                    Assert.Null(march());
                    AppViewModel.Alerts.CloseAllPopups();
                    // Three troops with the troop's + button, then send
                    for (var i = 0; i < 3; i++)
                        sending.TroopsList.First().SendTroop.IncreaseSelectedQuantity();
                    sending.OnClickSendTroops();
                });
                _start.WaitFor(() => march() != null && march().StateMovingForward != null, "the march");
                Assert.Contains(_start.Served.WorldData.Units, u => u.TargetUserId == Northgate && u.StateMovingForward != null);

                // Bottom menu → command centre → moving units
                CommandCenterContext centre = null;
                OpenCommandCentre();
                _start.WaitFor(() => (centre = Opened<CommandCenterForm>()?.Context) != null, "the command centre");
                _start.OnMainThread(() => centre.TabIndex.Set((int)CommandCenterContext.Tab.MovingUnits));
                _start.WaitFor(() => centre.MovingUnits.MovingUnitsList.Any(i => i.MoveProgress.CancelVisibility.Value), "the march listed");
                _start.OnMainThread(() => centre.MovingUnits.MovingUnitsList.First(i => i.MoveProgress.CancelVisibility.Value).MoveProgress.OnCancelClick());
                _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "the recall question");
                _start.OnMainThread(() => Opened<AlertPopup>().Context.FirstButtonClickCallback());
                _start.WaitFor(() => march().StateMovingBack != null, "the march turning home");
                var returning = string.Format(Localizer.Instance.Localize("forms-commandCenter-movingUnitsRecallFromUser"), "Northgate");
                _start.WaitFor(() => centre.MovingUnits.MovingUnitsList.Any(i => i.DirectionInfoText.Value == returning), "the return's row");
                // Home again, its troops are the user's again on both sides (the server's copy at
                // the next request, here the user's periodic refresh).
                _start.WaitFor(() => march() == null, "the march home");
                Assert.Equal(troops, _start.ReadUser(u => u.Troops.Get().CountByType.Values.Sum()));
                _start.OnMainThread(() => new AutoRefreshCmd().Execute());
                _start.WaitFor(() => !_start.Served.WorldData.Units.Any(u => u.TargetUserId == Northgate), "the march home on the server");
                Assert.Equal(served, _start.Served.TroopsData.Troops.CountByType.Values.Sum());
            }
            finally
            {
                _start.CloseAll();
            }
        }

        /// <summary>
        /// Sector → the radar building: the radar opens on its raid places; its mines tab asks the
        /// server for the places in the radar's range and lists the mines there; back on the raid
        /// places, the story place's side-mission button opens the side mission, whose new quest is
        /// started on the server.
        /// </summary>
        [Fact]
        public void RadarListsRaidPlacesAndMinesAndItsStoryPlaceStartsTheSideMission()
        {
            RadarContext radar = null;
            try
            {
                _start.OpenBuilding(138);
                _start.WaitFor(() => (radar = Opened<RadarForm>()?.Context) != null && radar.RaidLocations.Collection.Count > 0, "the radar's raid places");
                _start.OnMainThread(() => radar.TabIndex.Set((int)RadarContext.Tab.Locations));
                _start.WaitFor(() => radar.Locations.Collection.Count > 0, "the radar's mines");
                _start.OnMainThread(() => radar.TabIndex.Set((int)RadarContext.Tab.RaidLocations));
                _start.WaitFor(() => radar.RaidLocations.Collection.Any(place => place.IsSideMission.Value), "the story place");
                int quest = _start.ReadUser(u => u.Quests.GetOpenedStoryQuests().First().QuestId);
                _start.OnMainThread(() => radar.RaidLocations.Collection.First(place => place.IsSideMission.Value).OpenSideMission());
                _start.WaitFor(() => Opened<SideMissionForm>() != null, "the side mission");
                _start.WaitFor(() => User(u => u.Quests.GetStateById(quest).StateId == QuestStateId.InProgress), "the side mission started");
            }
            finally
            {
                _start.CloseAll();
            }
        }

        /// <summary>
        /// Bottom menu → command centre → mines: the mine the user holds is listed (its data from
        /// the server) and its store is collected into the user's resources.
        /// </summary>
        [Fact]
        public void OwnMineIsListedAndCollected()
        {
            CommandCenterContext centre = null;
            try
            {
                OpenCommandCentre();
                _start.WaitFor(() => (centre = Opened<CommandCenterForm>()?.Context) != null, "the command centre");
                _start.OnMainThread(() => centre.TabIndex.Set((int)CommandCenterContext.Tab.Mines));
                _start.WaitFor(() => centre.Locations.LocationsList.Any(item => item.Location != null), "the held mine");
                double before = _start.Served.Account.Resources.Titanite;
                _start.OnMainThread(() => centre.Locations.LocationsList.First(item => item.Location != null).CollectMineResources());
                _start.WaitFor(() => _start.Served.Account.Resources.Titanite > before, "the collect on the server");
            }
            finally
            {
                _start.CloseAll();
            }
        }

        /// <summary>
        /// After a restart the program holds no note of the places its marches target: the
        /// command centre's rows for the squad at the held mine and for a march to the other mine
        /// load the places and show them.
        /// </summary>
        [Fact]
        public void CommandCentreRowsLoadTheirTargetPlaceAfterARestart()
        {
            Func<Unit> march = () => User(user => user.Units.Get().FirstOrDefault(u => u.TargetUserId == -5001));
            CommandCenterContext centre = null;
            Action<CommandCenterContext.Tab> open = tab =>
            {
                _start.Restart(LoginParams.Default);
                OpenCommandCentre();
                _start.WaitFor(() => (centre = Opened<CommandCenterForm>()?.Context) != null, "the command centre");
                _start.OnMainThread(() => centre.TabIndex.Set((int)tab));
            };
            try
            {
                _start.OnMainThread(() => new UnitSendCmd(AppModel.UserId, -5001, null, new TroopsPayload { Order = TroopsOrderId.Occupation, Troops = new Troops(1, 1) }).Execute());
                _start.WaitFor(() => march() != null, "the march");
                open(CommandCenterContext.Tab.UnitsAtFront);
                _start.WaitFor(() => centre.UnitsAtFront.UnitsAtFrontList.Any(row => row.Name.Value == "Titanite mine"), "the squad's mine");
                open(CommandCenterContext.Tab.MovingUnits);
                _start.WaitFor(() => centre.MovingUnits.MovingUnitsList.Any(row => row.DirectionInfoText.Value == "Raid on the deposit Uranium mine"), "the march's mine");
                _start.OnMainThread(() => centre.MovingUnits.MovingUnitsList.First(row => row.MoveProgress.CancelVisibility.Value).MoveProgress.OnCancelClick());
                _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "the recall question");
                _start.OnMainThread(() => Opened<AlertPopup>().Context.FirstButtonClickCallback());
                _start.WaitFor(() => march() == null, "the march home");
                // And on the server at the next request, so that it lands in no later test.
                _start.OnMainThread(() => new AutoRefreshCmd().Execute());
                _start.WaitFor(() => !_start.Served.WorldData.Units.Any(u => u.TargetUserId == -5001), "the march home on the server");
            }
            finally
            {
                _start.CloseAll();
            }
        }

        /// <summary>
        /// The bottom menu's command centre button.
        /// </summary>
        private void OpenCommandCentre()
        {
            _start.OnMainThread(() => Opened<BottomMenuView>().Context.OnShowCommandCenterClick());
        }

        /// <summary>
        /// Map → the mode switch (towers) → two keypad moves while the first geometry slot is held,
        /// as the main thread's Update holds it while it uploads: each reply's grid goes to the
        /// second slot, which is built for the first and recoloured for the second, and the map
        /// runs on (an exception on the worker thread would end the process).
        /// </summary>
        [Fact]
        public void TowersModeBuildsTheSlotAReplyTakesWhileTheOtherIsHeld()
        {
            var map = OpenMap();
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            var slot0 = typeof(GlobalMapTowerLocationsAreaController).GetField("_hexMapGeometry0", Private);
            var slot1 = typeof(GlobalMapTowerLocationsAreaController).GetField("_hexMapGeometry1", Private);
            var area = _start.OnMainThread(() => Opened<GlobalMapTowerLocationsAreaController>());
            object held = null;
            GetTowersMapCmd last = null;
            int replies = 0;
            Action<GetTowersMapCmd> replied = cmd => { last = cmd; replies++; };
            try
            {
                _start.OnMainThread(map.OnSwitchModeClick);
                _start.WaitFor(() => (held = slot0.GetValue(area)) != null && ((Geometry)held).Width > 0, "the towers grid");
                _start.OnMainThread(() =>
                {
                    slot0.SetValue(area, null);
                    map.TowersLocationUpdated += replied;
                    var keypad = map.MapPosInputContext;
                    keypad.OnShowHide();
                    keypad.OnClick5(); keypad.OnClick0(); keypad.OnClick0();
                    keypad.OnEnterY();
                    keypad.OnClick5(); keypad.OnClick0(); keypad.OnClick0();
                    keypad.OnApply();
                    keypad.OnShowHide();
                    keypad.OnClick9(); keypad.OnClick0(); keypad.OnClick0();
                    keypad.OnApply();
                });
                // The second reply's grid is placed once its worker is done.
                _start.WaitFor(() => replies == 2 && (int)typeof(GlobalMapTowerLocationsAreaController).GetField("_hexMapPosX", Private).GetValue(area) == last.Rect.X1 / area.CellWidthKm, "the second reply's grid");
                Assert.Equal(((Geometry)held).Width, _start.OnMainThread(() => ((Geometry)slot1.GetValue(area))?.Width));
            }
            finally
            {
                _start.OnMainThread(() =>
                {
                    map.TowersLocationUpdated -= replied;
                    if (held != null)
                        slot0.SetValue(area, held);
                    map.OnGoHomeClick();
                    map.OnSwitchModeClick();
                });
                _start.CloseAll();
            }
        }

        /// <summary>
        /// A new game's user joins the data's alliance, which takes it at once (embassy → alliances
        /// → the tab of those open to join → the alliance's request); map → a member's sector → its
        /// menu offers resources → the form refuses an empty caravan; 100 credits → send: they leave
        /// the user on the client and on the server. The account the tests found is signed in again.
        /// </summary>
        [Fact]
        public void ResourcesAreSentToAMemberOfTheUsersAlliance()
        {
            _start.AsNewUser(() =>
            {
                _start.JoinOpenAlliance(1);

                var map = OpenMap();
                GlobalMapSectorMenuContext menu = null;
                _start.WaitFor(() => map.Sectors.Contexts.Any(s => s.NoteId == Northgate), "the member's sector");
                _start.OnMainThread(() => map.Sectors.Contexts.First(s => s.NoteId == Northgate).OpenMenu());
                _start.WaitFor(() => (menu = Opened<GlobalMapSectorMenuPopup>()?.Context) != null && menu.Sendresources.Value, "the offer of resources");
                _start.OnMainThread(menu.SendResources);
                // The form's context is internal: its bindings reach it by name.
                object form = null;
                _start.WaitFor(() => AppViewModel.Forms.CurrentForm?.Type == FormType.SendResourcesForm
                    && (form = AppViewModel.Forms.CurrentForm.GetType().GetProperties().First(p => p.Name == "Context" && p.PropertyType.Name == "SendResourcesContext").GetValue(AppViewModel.Forms.CurrentForm)) != null, "the form");
                var amount = (IntProperty)form.GetType().GetField("InputSelectorValue").GetValue(form);
                Action send = () => form.GetType().GetMethod("OnSendResources").Invoke(form, null);
                double client = _start.ReadUser(u => u.Resources.Raw.Money), served = _start.Served.Account.Resources.Money;
                int caravans = _start.ReadUser(u => u.RawGameData.WorldData.ResourceCaravansSentToday);

                _start.OnMainThread(() => { amount.Set(0); send(); });
                _start.WaitFor(() => Opened<AlertPopup>()?.Context.Message.Value == Localizer.Instance.Localize("forms-sendResourcesForm-emptyCaravan"), "the empty caravan's refusal");
                Assert.Equal(served, _start.Served.Account.Resources.Money);
                _start.OnMainThread(() =>
                {
                    AppViewModel.Alerts.CloseAllPopups();
                    amount.Set(100);
                    send();
                });
                _start.WaitFor(() => _start.Served.Account.Resources.Money == served - 100, "the resources sent on the server");
                Assert.Equal(client - 100, _start.ReadUser(u => u.Resources.Raw.Money), 0);
                // The sent caravan counts against the daily limits.
                Assert.Equal(caravans + 1, _start.ReadUser(u => u.RawGameData.WorldData.ResourceCaravansSentToday));
            });
        }

        /// <summary>
        /// A random teleport without its item: nothing is sent, the item's info popup offers it
        /// instead, and the user stays where it was; the offer's buy opens the black market's items.
        /// </summary>
        [Fact]
        public void TeleportWithoutTheItemOffersItAndLeavesTheUserInPlace()
        {
            MapPos before = _start.ReadUser(u => u.MapPos);
            _start.OnMainThread(() =>
            {
                AppViewModel.Popups.OpenSync(PopupType.TeleportActionPopup, new TeleportActionPopupContext.State { IsDirectTeleport = false });
                Opened<TeleportActionPopup>().Context.Click();
            });
            try
            {
                _start.WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.TeleportationUnavailablePopup, "the item's offer");
                Assert.Equal(before, _start.ReadUser(u => u.MapPos));
                _start.OnMainThread(Opened<TeleportationUnavailablePopup>().Context.Click);
                _start.WaitFor(() => Form<BlackMarketContext>()?.Items.TabIndex.Value == (int)BlackMarketItemsContext.Tab.Items, "the black market's items");
            }
            finally
            {
                _start.CloseAll();
            }
        }
    }
}
#endif
