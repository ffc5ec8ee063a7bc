/*
 * Ties PopupType.AllianceCityTeleportationAlertPopup to the plain PopupContext rather than a
 * dedicated context type, adding no behavior.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.Views.Base.Common;
using Assets.ViewModel.Common.Contextes;

namespace Assets.Views.Base.Popups
{
	public class AllianceCityTeleportationAlertPopup : Popup<PopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AllianceCityTeleportationAlertPopup;
			}
		}
	}
}
