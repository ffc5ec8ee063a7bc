/*
 * Ties PopupType.AllianceChatSettingsPopup to a popup bound to AllianceChatSettingsContext, with
 * no behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class AllianceChatSettingsPopup : Popup<Assets.ViewModel.Base.Popups.AllianceChatSettingsContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AllianceChatSettingsPopup;
			}
		}
	}
}
