/*
 * Error popup with nothing to initialise; clicking it restarts the application through
 * AppViewModel.Restart.
 */
using Application = UnityEngine.Application;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Popups
{
	public class ErrorIntroPopupContext : PopupContext<ErrorIntroPopupContext.State>
	{
		protected override void Set ()
		{
		}

		public void OnClick ()
		{
			AppViewModel.Restart ();
		}

		public class State
		{
		}
	}
}
