#if WEB_IN_BUILD
using System.Linq;
using Assets.Model;
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.Views.Base.Forms;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.Views.Controls.MainScene.Sector.Building;
using Assets.Views.Stormfall.MainScene.Sector;
using UnityEngine;
using Xunit;
using static Assets.Tests.StartFixture;

namespace Assets.Tests
{
    /// <summary>
    /// The main scene's own views (the player's level 2) and the screens they open, in the player's frames.
    /// </summary>
    [Collection("Start")]
    public class SceneTests
    {
        private readonly StartFixture _start;

        public SceneTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// A form made on its layer is shown at once, but its context waits for Open: the first
        /// refresh sees the state and what OnOpened hands the context (the market's header, which
        /// its tab switch reads), and closing switches the context off again.
        /// </summary>
        [Fact]
        public void FormContextIsFirstEnabledWithItsStateOnOpen()
        {
            _start.OnMainThread(() =>
            {
                var instance = AppViewModel.Layers.AddObject(LayerId.Forms, Resources.Load<GameObject>("Prefabs/Forms/BlackMarketForm"));
                try
                {
                    var form = instance.GetComponent<BlackMarketForm>();
                    Assert.True(instance.activeInHierarchy);
                    Assert.False(((IContext)form.Context).Enabled);

                    var state = new BlackMarketContext.State();
                    form.Open(FormOpenMethod.Clean, state);
                    Assert.True(((IContext)form.Context).Enabled);
                    Assert.Same(state, form.Context.CurrentState);
                    Assert.Equal((int)BlackMarketContext.Tab.Items, form.Context.TabIndex.Value);
                    Assert.True(((IContext)form.Context.Items).Enabled);

                    form.Close(FormOpenMethod.Clean);
                    Assert.False(((IContext)form.Context).Enabled);
                }
                finally
                {
                    UnityEngine.Object.Destroy(instance);
                }
            });
        }

        /// <summary>
        /// J12: bottom menu → map: the map opens on the user's own place, and the scene's map view
        /// makes an item for each place the stand-in sends for the part of the map the view shows
        /// (the user's sector, other users' sectors, the mines); back to the sector: the sector view
        /// holds a slot view showing each of the user's buildings.
        /// </summary>
        [Fact]
        public void MapAndSectorViewsShowTheUsersPlaces()
        {
            try
            {
                _start.OnMainThread(() => Opened<BottomMenuView>().Context.OnGoToMapClick());
                _start.WaitFor(() =>
                {
                    var map = AppViewModel.MainScene.Context.GlobalMap;
                    var view = MainSceneView.Modules.Map;
                    return map.Sectors.Contexts.Any(s => s.NoteId == AppModel.UserId) && map.Sectors.Count > 1 && map.Locations.Count > 0
                        && map.Sectors.Contexts.All(s => view.Sectors.FindView(c => c == s) != null)
                        && map.Locations.Contexts.All(l => view.Locations.FindView(c => c == l) != null);
                }, "the map view's places");
                var served = _start.Served.MapPos;
                _start.OnMainThread(() =>
                {
                    Assert.Equal(served.X, AppViewModel.MainScene.Context.GlobalMap.CurrentPosition.Value.X);
                    Assert.Equal(served.Y, AppViewModel.MainScene.Context.GlobalMap.CurrentPosition.Value.Y);
                });

                _start.OnMainThread(() => Opened<BottomMenuView>().Context.OnGoToSectorClick());
                _start.WaitFor(() =>
                {
                    var slots = ((SectorBinding)MainSceneView.Modules.Sector).GetComponentsInChildren<SectorBuildingView>();
                    return User(u => u.Sector.Buildings.ToList()).All(building => slots.Any(slot => slot.Building.gameObject.activeSelf
                        && slot.BaseContext.Context.Value.Slot.Value.SlotId == building.GraphicsInfo.SlotId
                        && slot.BaseContext.Context.Value.Building.Value.TypeId == building.TypeId));
                }, "the sector view's buildings");
            }
            finally
            {
                _start.CloseAll();
            }
        }
    }
}
#endif
