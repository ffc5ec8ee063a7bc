/*
 * Popup opened with a state and a close callback that receives a PopupType and a bool.
 */
using System;
using Assets.ViewModel.Base;
using Assets.ViewModel;


namespace Assets.ViewModel.Common.Navigation
{
    public interface IPopup : Base.Common.Navigation.IPopupState
    {
        void Open(object state, Action<PopupType, bool> closeCallback);

        void Close();

        void TryCancel();
    }
}
