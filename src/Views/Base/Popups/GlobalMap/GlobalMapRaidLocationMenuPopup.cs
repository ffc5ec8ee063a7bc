/*
 * Popup view binding GlobalMapRaidLocationMenuContext to the GlobalMapRaidLocationMenuPopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups.GlobalMap {
	public class GlobalMapRaidLocationMenuPopup : Common.Popup<ViewModel.Base.Popups.GlobalMap.GlobalMapRaidLocationMenuContext> {
		public override PopupType Type {
			get { return PopupType.GlobalMapRaidLocationMenuPopup; }
		}
	}
}
