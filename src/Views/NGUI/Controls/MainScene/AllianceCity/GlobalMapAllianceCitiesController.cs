using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.NGUI.Controls.MainScene.AllianceCity
{
    /// <summary>
    /// Shows the alliance cities of the map's current rect.
    /// </summary>
    public class GlobalMapAllianceCitiesController : GlobalMapItemsController<GlobalMapAllianceCityView, GlobalMapAllianceCityContext>
    {
    }
}
