/*
 * Ties PopupType.AllianceCityTeleportPopup to a popup bound to AllianceCityTeleportPopupContext,
 * with no behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class AllianceCityTeleportPopup : Popup<Assets.ViewModel.Base.Popups.AllianceCityTeleportPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AllianceCityTeleportPopup;
			}
		}
	}
}
