using System;
using Assets.ViewModel.Base;
using Assets.ViewModel;


namespace Assets.ViewModel.Common.Navigation
{
    public interface IPopup
    {
        PopupType Type { get; }

        bool IsModal { get; }

        bool IsOpened { get; }

        /// <summary>
        /// The close callback receives the popup type and a bool result.
        /// </summary>
        void Open(object state, Action<PopupType, bool> closeCallback);

        void Close();

        void TryCancel();
    }
}
