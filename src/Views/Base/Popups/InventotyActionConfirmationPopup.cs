/*
 * Popup view binding InventoryActionConfirmationPopupContext to the
 * InventoryActionConfirmationPopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	class InventotyActionConfirmationPopup : Common.Popup<InventoryActionConfirmationPopupContext> {
		public override PopupType Type {
			get { return PopupType.InventoryActionConfirmationPopup; }
		}
	}
}
