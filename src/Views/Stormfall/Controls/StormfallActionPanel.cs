using Assets.ViewModel.Stormfall.Controls.ActionPanel;

namespace Assets.Views.Stormfall.Controls
{
    /// <summary>
    /// Action panel view bound to the Stormfall context.
    /// </summary>
    public class StormfallActionPanel : Assets.Views.NGUI.Controls.ActionPanel<StormfallActionPanelContext>
    {
    }
}
