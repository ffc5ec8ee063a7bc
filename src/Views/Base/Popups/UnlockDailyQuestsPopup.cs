/*
 * Internal popup view typed on UnlockDailyQuestsContext; its only member reports
 * PopupType.UnlockDailyQuestsPopup as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
    internal class UnlockDailyQuestsPopup : Popup<UnlockDailyQuestsContext>
    {
        public override PopupType Type
        {
            get { return PopupType.UnlockDailyQuestsPopup; }
        }
    }
}
