/*
 * Intro form that either starts a new game by running the Continue callback from State, or opens
 * the authorization popup with no state.
 */
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using System;

namespace Assets.ViewModel.Popups
{
	public class FirstIntroContext : FormContext<FirstIntroContext.State>
	{
		public readonly BoolProperty ShowProgress = new BoolProperty();
		public readonly FloatProperty ProgressValue = new FloatProperty();
		public readonly StringProperty ProgressText = new StringProperty();

		public void OnNewGame()
		{
			// With no Continue callback the click does nothing, and the progress indicator is
			// shown only when the callback will run.
			if (CurrentState.Continue != null)
			{
                ShowProgress.Set(true);
				CurrentState.Continue ();
			}
		}

        public void OnOpenLoginPopup()
        {
            AppViewModel.Popups.Open(PopupType.AuthorizationPopup, null);
        }

        public class State
		{
			public Action Continue;
		}
	}
}
