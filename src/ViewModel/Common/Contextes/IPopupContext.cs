/*
 * Popup context that receives a bool close action and is notified on close.
 */
using System;

namespace Assets.ViewModel.Common.Contextes
{
    public interface IPopupContext
    {
        void SetCloseAction(Action<bool> action);

        void OnClosed();
    }
}
