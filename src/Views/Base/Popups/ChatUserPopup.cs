/*
 * Ties PopupType.ChatUserPopup to a popup bound to ChatUserContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class ChatUserPopup : Popup<Assets.ViewModel.Base.Popups.ChatUserContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ChatUserPopup;
			}
		}
	}
}
