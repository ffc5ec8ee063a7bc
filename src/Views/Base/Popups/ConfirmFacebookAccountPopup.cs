/*
 * Ties PopupType.ConfirmFacebookAccountPopup to a popup bound to ConfirmAccountPopupContext, with
 * no behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class ConfirmFacebookAccountPopup : Popup<Assets.ViewModel.Base.Popups.ConfirmAccountPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ConfirmFacebookAccountPopup;
			}
		}
	}
}
