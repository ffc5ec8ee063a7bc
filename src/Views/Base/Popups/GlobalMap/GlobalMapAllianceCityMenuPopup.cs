/*
 * Popup view binding GlobalMapAllianceCityMenuContext to the GlobalMapAllianceCityMenuPopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Views.Base.Popups.GlobalMap {
	public class GlobalMapAllianceCityMenuPopup : Common.Popup<GlobalMapAllianceCityMenuContext> {
		public override PopupType Type {
			get { return PopupType.GlobalMapAllianceCityMenuPopup; }
		}
	}
}
