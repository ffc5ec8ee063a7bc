/*
 * Popup view binding InventorySlotsUnlockPopupContext to the InventorySlotsUnlockPopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	class InventorySlotsUnlockPopup : Common.Popup<InventorySlotsUnlockPopupContext> {
		public override PopupType Type {
			get { return PopupType.InventorySlotsUnlockPopup; }
		}
	}
}
