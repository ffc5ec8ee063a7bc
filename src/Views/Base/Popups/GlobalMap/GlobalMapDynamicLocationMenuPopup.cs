/*
 * Popup view binding GlobalMapDynamicLocationMenuContext to the GlobalMapDynamicLocationMenuPopup
 * type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Views.Base.Popups.GlobalMap {
	public class GlobalMapDynamicLocationMenuPopup : Common.Popup<GlobalMapDynamicLocationMenuContext> {
		public override PopupType Type {
			get { return PopupType.GlobalMapDynamicLocationMenuPopup; }
		}
	}
}
