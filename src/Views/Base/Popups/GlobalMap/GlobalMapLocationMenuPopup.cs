/*
 * Popup view binding GlobalMapLocationMenuContext to the GlobalMapLocationMenuPopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Views.Base.Popups.GlobalMap {
	public class GlobalMapLocationMenuPopup : Common.Popup<GlobalMapLocationMenuContext> {
		public override PopupType Type {
			get { return PopupType.GlobalMapLocationMenuPopup; }
		}
	}
}
