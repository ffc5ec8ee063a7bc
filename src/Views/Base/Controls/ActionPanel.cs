/*
 * Binds the NGUI action panel control to the base action panel context.
 */
using Assets.ViewModel.Base.Controls.ActionPanel;

namespace Assets.Views.Base.Controls
{
	public class ActionPanel : Views.NGUI.Controls.ActionPanel<ActionPanelContext>
	{
	}
}
