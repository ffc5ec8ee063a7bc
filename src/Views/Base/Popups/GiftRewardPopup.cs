/*
 * Popup view binding GiftRewardPopupContext to the GiftRewardPopup type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	public class GiftRewardPopup : Common.Popup<GiftRewardPopupContext> {
		public override PopupType Type {
			get { return PopupType.GiftRewardPopup; }
		}
	}
}
