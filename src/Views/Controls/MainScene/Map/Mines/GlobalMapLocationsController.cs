/*
 * An item controller for mine location views, using the generic base behavior unchanged.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;

namespace Assets.Views.Controls.MainScene.Map.Mines
{
    public class GlobalMapLocationsController : GlobalMapItemsController<GlobalMapLocationView, GlobalMapLocationContext>
    {
      
    }
}
