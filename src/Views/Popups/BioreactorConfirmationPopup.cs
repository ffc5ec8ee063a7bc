/*
 * Popup view for BioreactorConfirmationContext, identified as
 * PopupType.BioreactorConfirmationPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class BioreactorConfirmationPopup : Base.Common.Popup<BioreactorConfirmationContext>
    {
        public override PopupType Type
        {
            get { return PopupType.BioreactorConfirmationPopup; }
        }
    }
}
