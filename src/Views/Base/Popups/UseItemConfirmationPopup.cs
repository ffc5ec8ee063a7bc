/*
 * Timer-closed popup view typed on UseItemConfirmationContext; its only member reports
 * PopupType.UseItemConfirmationPopup as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
    public class UseItemConfirmationPopup : CloseByTimerPopup<UseItemConfirmationContext>
    {
        public override PopupType Type
        {
            get { return PopupType.UseItemConfirmationPopup; }
        }
    }
}
