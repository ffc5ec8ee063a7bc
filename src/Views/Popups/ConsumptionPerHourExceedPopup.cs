/*
 * Popup view for ConsumptionPerHourExceedPopupContext, identified by
 * PopupType.ConsumptionPerHourExceedPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.Views.Popups
{
    public class ConsumptionPerHourExceedPopup : Base.Common.Popup<ConsumptionPerHourExceedPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ConsumptionPerHourExceedPopup; }
        }
    }
}
