/*
 * Popup view for CapacityAlertPopupContext, identified as PopupType.CapacityAlertPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class CapacityAlertPopup : Base.Common.Popup<CapacityAlertPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.CapacityAlertPopup; }
        }
    }
}
