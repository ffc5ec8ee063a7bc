/*
 * Popup view for ErrorIntroPopupContext, typed PopupType.ErrorIntroPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class ErrorIntroPopup : Base.Common.Popup<ErrorIntroPopupContext>
    {
        public override PopupType Type { get { return PopupType.ErrorIntroPopup; } }
    }
}
