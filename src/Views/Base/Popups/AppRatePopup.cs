/*
 * Modal popup bound to AppRatePopupContext and registered as PopupType.AppRatePopup, with no other
 * behavior.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class AppRatePopup : Popup<Assets.ViewModel.Base.Popups.AppRatePopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AppRatePopup;
			}
		}

		public override bool IsModal
		{
			get
			{
				return true;
			}
		}
	}
}
