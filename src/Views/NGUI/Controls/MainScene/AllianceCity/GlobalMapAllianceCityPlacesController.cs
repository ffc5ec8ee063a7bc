using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.NGUI.Controls.MainScene.AllianceCity
{
    /// <summary>
    /// Shows the places where the alliance city may be built or moved.
    /// </summary>
    public class GlobalMapAllianceCityPlacesController : GlobalMapItemsController<GlobalMapAllianceCityPlaceView, GlobalMapAllianceCityPlaceContext>
    {
    }
}
