/*
 * An item controller for raid location views, using the generic base behavior with no overrides.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;

namespace Assets.Views.Controls.MainScene.Map.Raids
{
    public class GlobalMapRaidLocationsController : GlobalMapItemsController<GlobalMapRaidLocationView, GlobalMapRaidLocationContext>
    {
        
    }
}
