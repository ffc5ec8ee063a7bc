/*
 * Popup view binding GlobalMapAllianceCityPlacePopupContext to the GlobalMapAllianceCityPlacePopup
 * type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	public class GlobalMapAllianceCityPlacePopup : Common.Popup<GlobalMapAllianceCityPlacePopupContext> {
		public override PopupType Type {
			get { return PopupType.GlobalMapAllianceCityPlacePopup; }
		}
	}
}
