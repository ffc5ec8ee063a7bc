/*
 * Popup context with a wizard state type whose Set override does nothing, so no state is applied.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Popups
{
	public class WizardPopupContextStub<TWizardPopupContext> : PopupContext<TWizardPopupContext>  where TWizardPopupContext : class
	{
	    public WizardPopupContextStub() : base() { }

        protected override void Set() { }
	}
}
