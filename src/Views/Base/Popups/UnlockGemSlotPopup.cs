/*
 * Popup view typed on UnlockGemSlotPopupContext; its only member reports
 * PopupType.UnlockGemSlotPopup as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
    public class UnlockGemSlotPopup : Popup<UnlockGemSlotPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.UnlockGemSlotPopup; }
        }
    }
}
