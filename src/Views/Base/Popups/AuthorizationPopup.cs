/*
 * Ties PopupType.AuthorizationPopup to a popup bound to AuthorizationContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class AuthorizationPopup : Popup<Assets.ViewModel.Base.Popups.AuthorizationContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AuthorizationPopup;
			}
		}
	}
}
