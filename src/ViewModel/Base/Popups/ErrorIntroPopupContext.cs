/*
 * Shows an error intro popup with no state. Its click handler asks login to restart with default
 * parameters.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Popups
{
	public class ErrorIntroPopupContext : PopupContext<ErrorIntroPopupContext.State>
	{
		protected override void Set()
		{
		}

		public void OnClick()
		{
			AppViewModel.Login.RequestRestart(Common.Login.LoginParams.Default());
		}

		public class State
		{
		}
	}
}
