/*
 * Popup view binding GlobalMapTeleportPopupContext to the GlobalMapTeleportPopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	public class GlobalMapTeleportPopup : Common.Popup<GlobalMapTeleportPopupContext> {
		public override PopupType Type {
			get { return PopupType.GlobalMapTeleportPopup; }
		}
	}
}
