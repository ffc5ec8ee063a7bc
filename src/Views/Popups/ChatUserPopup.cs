/*
 * Popup view for ChatUserContext, identified as PopupType.ChatUserPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class ChatUserPopup : Base.Common.Popup<ChatUserContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ChatUserPopup; }
        }
    }
}
