/*
 * Popup view binding InventoryKeyBuyingPopupContext to the InventoryKeyBuyingPopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	class InventoryKeyBuyingPopup : Common.Popup<InventoryKeyBuyingPopupContext> {
		public override PopupType Type {
			get { return PopupType.InventoryKeyBuyingPopup; }
		}
	}
}
