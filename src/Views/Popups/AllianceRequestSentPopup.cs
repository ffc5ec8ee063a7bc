/*
 * Popup view for AllianceRequestSentPopupContext, identified as
 * PopupType.AllianceRequestSentPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class AllianceRequestSentPopup : Base.Common.Popup<AllianceRequestSentPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AllianceRequestSentPopup; }
        }
    }
}
