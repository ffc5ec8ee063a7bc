using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// The popup saying teleportation is unavailable, bound to TeleportationUnavailablePopupContext.
	/// </summary>
	public class TeleportationUnavailablePopup : Popup<Assets.ViewModel.Base.Popups.TeleportationUnavailablePopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.TeleportationUnavailablePopup;
			}
		}
	}
}
