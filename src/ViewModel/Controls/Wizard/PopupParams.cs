/*
 * Per-step settings for the wizard popup: display flags, text and an optional arrow direction,
 * built fresh by each step method and stored in a context's Parameters. WizardManager checks
 * ShowAssistant and ShadeUi to judge whether the popup is shown.
 */
using System;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Controls.Wizard
{
	public class PopupParams
	{
		public Action WizardCallback;

		public bool LockUi;

		public bool ShowClickableBlocker;

		public bool ShowClickableBlocker2;

		public bool EnableSelectionArea;

		public bool EnableClickableBlockerAfterContinue;

		public bool ShowAssistanAfterContinue;

		public bool ShowFullShadeAfterContinue;

		public bool ShadeUi;

		public bool ShowFullShade;

		public bool ShowNavigation;

		public bool ShowAssistant;

		public bool ShowCloseButton;

		public bool ShowNextButton;

		public bool ShowNextButton2;

		public bool ShowSkipButton;

		public bool ResetShadeAfterClick;

		public bool ResetSelectionAreaAfterClick;

		public bool NeedPlaySound;

		public string Text;

		/// <summary>
		/// Nullable, so a step can leave the arrow unset; among the VIP steps only the bonuses step
		/// sets one, Top, together with ShowNavigation.
		/// </summary>
		public WizardPopupContext.ArrowType? NavArrowType;
	}
}
