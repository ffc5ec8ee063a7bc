/*
 * Ties PopupType.ChooseLanguagePopup to a popup bound to ChooseLanguageContext, adding nothing
 * else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class ChooseLanguagePopup : Popup<Assets.ViewModel.Base.Popups.ChooseLanguageContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ChooseLanguagePopup;
			}
		}
	}
}
