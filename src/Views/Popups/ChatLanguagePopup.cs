/*
 * Popup view for ChatLanguagePopupContext, identified as PopupType.ChatLanguagePopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class ChatLanguagePopup : Base.Common.Popup<ChatLanguagePopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ChatLanguagePopup; }
        }
    }
}
