/*
 * Reuses the generic map items controller for mine location views and their contexts.
 */
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Mines {
    public class GlobalMapLocationsController : GlobalMapItemsController<GlobalMapLocationView, GlobalMapLocationContext> {
    }
}
