/*
 * Popup view binding ExtractGemPopupContext to the ExtractGemPopup type; it reports itself as
 * modal.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups {
	public class ExtractGemPopup : Common.Popup<ExtractGemPopupContext> {
		public override PopupType Type {
			get { return PopupType.ExtractGemPopup; }
		}

		public override bool IsModal {
			get { return true; }
		}
	}
}
