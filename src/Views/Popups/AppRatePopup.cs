/*
 * Popup view for AppRatePopupContext, typed PopupType.AppRatePopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
	public class AppRatePopup : Base.Common.Popup<AppRatePopupContext>
	{
		public override PopupType Type
		{
			get { return PopupType.AppRatePopup; }
		}
	}
}
