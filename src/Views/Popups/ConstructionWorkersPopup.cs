/*
 * Popup view for ConstructionWorkerPopupContext; its Type returns
 * PopupType.ConstructionWorkerPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class ConstructionWorkersPopup : Base.Common.Popup<ConstructionWorkerPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ConstructionWorkerPopup; }
        }
    }
}
