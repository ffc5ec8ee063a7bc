using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.Views.Common;

namespace Assets.Views.Base.Common
{
    /// <summary>
    /// A popup that PopupManager opens from its prefab. Its context closes it through the callback
    /// given on opening; a cancel (the back button) closes it unless OnTryCancel is overridden.
    /// </summary>
    public abstract class Popup<TContext> : BaseView<TContext>, IPopup
        where TContext : IContext, new()
    {
        private Action<PopupType, bool> _closeCallback;

        public abstract PopupType Type { get; }

        public virtual bool IsModal
        {
            get { return false; }
        }

        public bool IsOpened { get; private set; }

        public void Open(object state, Action<PopupType, bool> closeCallback)
        {
            // Hidden first, so that a popup shown on creation re-enables its context with the state.
            gameObject.SetActive(false);
            _closeCallback = closeCallback;
            var popupContext = Context as IPopupContext;
            if (popupContext != null)
                popupContext.SetCloseAction(RequestClose);
            var withState = Context as IPopupContextWithState;
            if (withState != null)
                withState.SetState(state);
            IsOpened = true;
            gameObject.SetActive(true);
            OnOpened(state);
            OnOpened();
        }

        /// <summary>
        /// The context is enabled only while the popup is opened: the popup is shown once on creation,
        /// before Open hands its state over, and its context's first enable must see that state.
        /// </summary>
        protected override void EnableContext()
        {
            if (IsOpened)
                base.EnableContext();
        }

        public void Close()
        {
            var wasOpened = IsOpened;
            IsOpened = false;
            gameObject.SetActive(false);
            if (!wasOpened)
                return;
            OnClosed();
            var popupContext = Context as IPopupContext;
            if (popupContext != null)
                popupContext.OnClosed();
        }

        public void TryCancel()
        {
            OnTryCancel();
        }

        /// <summary>
        /// Asks the manager to close this popup, now or on the next frame.
        /// </summary>
        protected void RequestClose(bool sync)
        {
            if (_closeCallback != null)
                _closeCallback(Type, sync);
        }

        protected virtual void OnTryCancel()
        {
            RequestClose(false);
        }

        internal virtual void OnOpened(object state)
        { }

        protected virtual void OnOpened()
        { }

        protected virtual void OnClosed()
        { }
    }

    /// <summary>
    /// A popup that holds back every other popup until it is closed.
    /// </summary>
    public abstract class ModalPopup<TContext> : Popup<TContext>
        where TContext : IContext, new()
    {
        public override bool IsModal
        {
            get { return true; }
        }
    }
}
