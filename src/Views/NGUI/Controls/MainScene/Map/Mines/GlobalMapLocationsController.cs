using Assets.Models.Base.AppModel.Core;
using Assets.Models.Base.Controls.MainScene.Map.Activation;
using Assets.Models.Base.Controls.MainScene.Map.Mines;
using Assets.Models.Base.Gameplay.Locations;
using Assets.Models.Base.Gameplay.Locations.Mines.ProductionProgress;
using Assets.Models.Base.Gameplay.Mines;
using Assets.Models.Base.Gameplay.Locations.Mines.InactivityProgress;
using Assets.ViewModel.Base.AppViewModel.Core;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Gameplay.Locations.Mines;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Mines
{
  /// <summary>
  /// All behaviour comes from the generic base, typed to mine location views and contexts.
  /// </summary>
  public class GlobalMapLocationsController : GlobalMapItemsController<GlobalMapLocationView, GlobalMapLocationContext>
  {
    
  }
}
