/*
 * Ties PopupType.AllianceCityRequiredTechnologiesPopup to a popup bound to
 * AllianceCityRequiredTechnologiesPopupContext, with no behavior beyond the base Popup.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class AllianceCityRequiredTechnologiesPopup : Popup<Assets.ViewModel.Base.Popups.AllianceCityRequiredTechnologiesPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AllianceCityRequiredTechnologiesPopup;
			}
		}
	}
}
