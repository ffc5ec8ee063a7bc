/*
 * Declares the popup view over RequestReturnNothingPopupContext, naming its base and context types
 * in full, with PopupType.RequestReturnNothingPopup as its type.
 */
using Assets.ViewModel;
using System;
using Assets.ViewModel.Base;

namespace Assets.Views.Popups
{
    public class RequestReturnNothingPopup : Base.Common.Popup<ViewModel.Popups.RequestReturnNothingPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.RequestReturnNothingPopup; }
        }
    }
}
