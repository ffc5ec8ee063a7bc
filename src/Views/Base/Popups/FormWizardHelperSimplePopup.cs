/*
 * Popup view binding FormWizardHelperSimplePopupContext to its FormWizardHelperSimplePopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	class FormWizardHelperSimplePopup : Common.Popup<FormWizardHelperSimplePopupContext> {
		public override PopupType Type {
			get { return PopupType.FormWizardHelperSimplePopup; }
		}
	}
}
