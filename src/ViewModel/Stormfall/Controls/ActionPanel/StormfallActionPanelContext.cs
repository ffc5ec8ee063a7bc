/*
 * Groups the four action-panel sub-contexts, build, research, training and tracking, into one
 * simple context.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls.ActionPanel;

namespace Assets.ViewModel.Stormfall.Controls.ActionPanel
{
    public class StormfallActionPanelContext : SimpleContext
    {
        public readonly ActionPanelBuildContext Build = new ActionPanelBuildContext();
        /// <summary>
        /// The research context is constructed with the Lab tab kind, passed as its int value.
        /// </summary>
        public readonly ActionPanelResearchContext Research = new ActionPanelResearchContext((int) ActionPanelTabKind.Lab);
        public readonly ActionPanelTrainingContext Training = new ActionPanelTrainingContext();
        public readonly ActionPanelTrackingContext Tracking = new ActionPanelTrackingContext();
    }
}
