/*
 * Groups the four action panel sections (build, research, training and tracking), each created
 * once together with the panel.
 */
namespace Assets.ViewModel.Controls.ActionPanel
{
	using Assets.ViewModel.Common.Contextes;

	public class ActionPanelContext : SimpleContext
	{
		public readonly ActionPanelBuildContext Build = new ActionPanelBuildContext();

		public readonly ActionPanelResearchContext Research = new ActionPanelResearchContext();

		public readonly ActionPanelTrainingContext Training = new ActionPanelTrainingContext();

		public readonly ActionPanelTrackingContext Tracking = new ActionPanelTrackingContext();
	}
}
