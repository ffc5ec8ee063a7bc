/*
 * Action panel view typed on StormfallActionPanelContext, adding no members.
 */
using Assets.ViewModel.Stormfall.Controls.MainScene;

namespace Assets.Views.Stormfall.Controls
{
    public class StormfallActionPanel : Assets.Views.Controls.ActionPanel<StormfallActionPanelContext>
    {
    }
}
