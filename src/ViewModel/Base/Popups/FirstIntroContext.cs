/*
 * Drives the first intro form. A new game shows the progress indicator and then invokes the
 * Continue action from State. The login choice opens the authorization popup with no state.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	public class FirstIntroContext : FormContext<FirstIntroContext.State>
	{
		public class State
		{
			public Action Continue;
		}

		public readonly BoolProperty ShowProgress = new BoolProperty();
		public readonly FloatProperty ProgressValue = new FloatProperty();
		public readonly StringProperty ProgressText = new StringProperty();

		public void OnNewGame()
		{
			// With no Continue action, the click does nothing and the progress indicator stays
			// hidden.
			if (CurrentState.Continue == null)
				return;

			ShowProgress.Set(true);
			CurrentState.Continue();
		}

		public void OnOpenLoginPopup()
		{
			AppViewModel.Popups.Open(PopupType.AuthorizationPopup, null);
		}
	}
}
