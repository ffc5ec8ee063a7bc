/*
 * Popup view binding GooglePlayContext to the GooglePlayPopup type; it reports itself as modal.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	public class GooglePlayPopup : Common.Popup<GooglePlayContext> {
		public override PopupType Type {
			get { return PopupType.GooglePlayPopup; }
		}

		public override bool IsModal {
			get { return true; }
		}
	}
}
