/*
 * Item controller for mine locations: GlobalMapItemsController set to GlobalMapLocationView and
 * GlobalMapLocationContext, with no members of its own.
 */
using Assets.Model.Base.Gameplay.Locations;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Mines
{
  public class GlobalMapLocationsController : GlobalMapItemsController<GlobalMapLocationView, GlobalMapLocationContext>
  {
    
  }
}
