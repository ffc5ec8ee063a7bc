/*
 * Popup view binding GemBonusesPopupContext to the GemBonusesPopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	public class GemBonusesPopup : Common.Popup<GemBonusesPopupContext> {
		public override PopupType Type {
			get { return PopupType.GemBonusesPopup; }
		}
	}
}
