/*
 * Modal popup for ErrorPopupContext, typed PopupType.ErrorPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
	public class ErrorPopup : Base.Common.ModalPopup<ErrorPopupContext>
	{
		public override PopupType Type
	    {
			get { return PopupType.ErrorPopup; }
	    }
	}
}
