/*
 * Popup view for ChooseLanguageContext, typed PopupType.ChooseLanguagePopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
	public class ChooseLanguagePopup : Base.Common.Popup<ChooseLanguageContext>
	{
		public override PopupType Type
		{
			get { return PopupType.ChooseLanguagePopup; }
		}
	}
}
