/*
 * Popup view for AllianceMessageRecipientsContext, identified as
 * PopupType.AllianceMessageRecipientsPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class AllianceMessageRecipientsPopup : Base.Common.Popup<AllianceMessageRecipientsContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AllianceMessageRecipientsPopup; }
        }
    }
}
