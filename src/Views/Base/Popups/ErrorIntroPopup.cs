/*
 * Popup view for the error intro, bound to its context under the ErrorIntroPopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	public class ErrorIntroPopup : Common.Popup<ErrorIntroPopupContext> {
		public override PopupType Type {
			get { return PopupType.ErrorIntroPopup; }
		}
	}
}
