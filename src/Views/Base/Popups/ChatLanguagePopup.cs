/*
 * Ties PopupType.ChatLanguagePopup to a popup bound to ChatLanguagePopupContext, adding nothing
 * else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class ChatLanguagePopup : Popup<Assets.ViewModel.Base.Popups.ChatLanguagePopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ChatLanguagePopup;
			}
		}
	}
}
