/*
 * Binds the action panel view to StormfallActionPanelContext, adding nothing to the generic base.
 */
using Assets.ViewModel.Base.Controls.ActionPanel;
using Assets.Views.NGUI.Controls;
using Assets.Views.Controls;

namespace Assets.ViewModel.Stormfall.Controls.MainScene
{
    public class StormfallActionPanel : ActionPanel<StormfallActionPanelContext>
    {
    }
}
