/*
 * Popup view for ConstructionAvailabilityContext, identified as
 * PopupType.ConstructionAvailabilityPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class ConstructionAvailabilityPopup : Base.Common.Popup<ConstructionAvailabilityContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ConstructionAvailabilityPopup; }
        }
    }
}
