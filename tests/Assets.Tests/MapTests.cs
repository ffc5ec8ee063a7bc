#if WEB_IN_BUILD
using System;
using System.Linq;
using System.Threading;
using Assets.Model;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Base.Popups;
using Assets.Views.Common;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// The world map, teleport, marches and the command centre, mines, radar and side missions,
    /// from the player's main scene against the stand-in server.
    /// </summary>
    [Collection("Start")]
    public class MapTests
    {
        private readonly StartFixture _start;

        public MapTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// Polls on the main thread until the condition holds (or the time runs out).
        /// </summary>
        private bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            bool done = false;
            for (var end = DateTime.UtcNow.AddSeconds(seconds); !done && DateTime.UtcNow < end;)
            {
                _start.OnMainThread(() => done = condition());
                if (!done)
                    Thread.Sleep(50);
            }
            return done;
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
                AppViewModel.MainScene.OpenMap();
                map = AppViewModel.MainScene.Context.GlobalMap;
                var at = map.CurrentPosition.Value;
                map.CurrentRect.Set(new MapRectStruct { X1 = at.X - 15, Y1 = at.Y - 15, X2 = at.X + 15, Y2 = at.Y + 15 });
            });
            return map;
        }

        /// <summary>
        /// The context of the opened view of a form or popup (what its buttons' bindings call).
        /// </summary>
        private static TContext Opened<TView, TContext>() where TView : BaseView<TContext> where TContext : IContext, new()
        {
            var view = UnityEngine.Object.FindObjectsOfType<TView>().LastOrDefault();
            return view == null ? default(TContext) : view.Context;
        }

        /// <summary>
        /// Bottom menu → map: the map opens on the user's own place and, once the map view hands
        /// it the rect it shows, lists the sectors and mines the server holds there.
        /// </summary>
        [Fact]
        public void MapOpensOnTheUsersPlaceAndListsThePlacesAround()
        {
            var map = OpenMap();
            var served = _start.Server.Methods.UserGameData.MapPos;
            try
            {
                Assert.True(WaitFor(() => map.Sectors.Count > 1 && map.Locations.Count > 0), "the map lists no places");
                _start.OnMainThread(() =>
                {
                    Assert.Equal(served.X, map.CurrentPosition.Value.X);
                    Assert.Equal(served.Y, map.CurrentPosition.Value.Y);
                    Assert.Contains(map.Sectors.Contexts, sector => sector.NoteId == AppModel.UserId);
                });
            }
            finally
            {
                _start.OnMainThread(() => AppViewModel.MainScene.OpenSector());
            }
        }

        /// <summary>
        /// A free portal on the map → jump here → teleport with the owned directed-teleport item:
        /// the item is spent and the user's sector stands where the portal was.
        /// </summary>
        [Fact]
        public void TeleportWithAnOwnedItemMovesTheUserOntoTheFreePortal()
        {
            var map = OpenMap();
            UserNote portal = null;
            int items = 0;
            try
            {
                Assert.True(WaitFor(() => (portal = map.Sectors.Contexts.Select(s => AppModel.UserNotes[s.NoteId]).FirstOrDefault(n => n.MapStateId == MapStateId.InactiveFree)) != null));
                _start.OnMainThread(() =>
                {
                    using (var user = AppModel.ReadUser())
                        items = user.BlackMarket.GetItemsCount((int)BlackMarketItemId.TeleportationItemKm);
                    AppViewModel.Popups.OpenSync(PopupType.GlobalMapTeleportPopup, new GlobalMapTeleportPopupContext.State { Note = portal });
                    Opened<GlobalMapTeleportPopup, GlobalMapTeleportPopupContext>().Click();
                });
                Assert.True(WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.TeleportActionPopup));
                _start.OnMainThread(() => Opened<TeleportActionPopup, TeleportActionPopupContext>().Click());

                Assert.True(WaitFor(() =>
                {
                    using (var user = AppModel.ReadUser())
                        return portal.MapPos.Equals(user.MapPos) && user.Map.StateId == MapStateId.Active;
                }), "the user did not move");
                _start.OnMainThread(() =>
                {
                    using (var user = AppModel.ReadUser())
                        Assert.Equal(items - 1, user.BlackMarket.GetItemsCount((int)BlackMarketItemId.TeleportationItemKm));
                });
                Assert.Equal(portal.MapPos, _start.Server.Methods.UserGameData.MapPos);
            }
            finally
            {
                _start.OnMainThread(() =>
                {
                    AppViewModel.Popups.CloseAllPopups();
                    AppViewModel.MainScene.OpenSector();
                });
            }
        }

        /// <summary>
        /// A random teleport without its item: nothing is sent, the item's info popup offers it
        /// instead, and the user stays where it was.
        /// </summary>
        [Fact]
        public void TeleportWithoutTheItemOffersItAndLeavesTheUserInPlace()
        {
            MapPos before = null;
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                    before = user.MapPos;
                AppViewModel.Popups.OpenSync(PopupType.TeleportActionPopup, new TeleportActionPopupContext.State { IsDirectTeleport = false });
                Opened<TeleportActionPopup, TeleportActionPopupContext>().Click();
            });
            try
            {
                Assert.True(WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.TeleportationUnavailablePopup));
                _start.OnMainThread(() =>
                {
                    using (var user = AppModel.ReadUser())
                        Assert.Equal(before, user.MapPos);
                });
            }
            finally
            {
                _start.OnMainThread(() => AppViewModel.Popups.CloseAllPopups());
            }
        }
    }
}
#endif
