/*
 * Popup view for AllianceChatSettingsContext, identified as PopupType.AllianceChatSettingsPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class AllianceChatSettingsPopup : Base.Common.Popup<AllianceChatSettingsContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AllianceChatSettingsPopup; }
        }
    }
}
