/*
 * Ties PopupType.AllianceMessageRecipientsPopup to a popup bound to
 * AllianceMessageRecipientsContext, with no behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class AllianceMessageRecipientsPopup : Popup<Assets.ViewModel.Base.Popups.AllianceMessageRecipientsContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AllianceMessageRecipientsPopup;
			}
		}
	}
}
