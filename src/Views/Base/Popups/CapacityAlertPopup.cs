/*
 * Ties PopupType.CapacityAlertPopup to a popup bound to CapacityAlertPopupContext, adding nothing
 * else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class CapacityAlertPopup : Popup<Assets.ViewModel.Base.Popups.CapacityAlertPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.CapacityAlertPopup;
			}
		}
	}
}
