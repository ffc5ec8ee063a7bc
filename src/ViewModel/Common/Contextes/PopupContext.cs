namespace Assets.ViewModel.Common.Contextes
{
    using System;

    /// <summary>
    /// SetState stores the state and then calls Set. When NullableState is false, a null state
    /// throws instead, and CurrentState is left null.
    /// </summary>
    public abstract class PopupContext<TState> : PopupContext, IPopupContext, IPopupContextWithState
        where TState : class
    {
        protected TState CurrentState;

        protected PopupContext()
        {
        }

        protected virtual bool NullableState
        {
            get { return true; }
        }

        public void SetState(object state)
        {
            // Null passes the cast. A state of another type throws InvalidCastException before
            // anything is stored.
            CurrentState = (TState)state;
            if (CurrentState == null && NullableState == false)
                throw new InvalidOperationException(GetType() + ": State is null");

            Set();
        }

        protected abstract void Set();
    }

    public abstract class PopupContextRefreshable<TState> : PopupContextRefreshable, IPopupContext, IPopupContextWithState
        where TState : class
    {
        protected TState CurrentState;

        protected PopupContextRefreshable()
        {
        }

        protected virtual bool NullableState
        {
            get { return true; }
        }

        public void SetState(object state)
        {
            // Same rules as the typed overload. A state of the wrong type throws
            // InvalidCastException at the cast.
            SetState((TState)state);
        }

        public void SetState(TState state)
        {
            CurrentState = state;
            if (CurrentState == null && NullableState == false)
                throw new InvalidOperationException(GetType() + ": State is null");

            Set();
        }

        protected virtual void Set()
        {
        }
    }

    /// <summary>
    /// Close does nothing until a close action is supplied through the explicit
    /// IPopupContext.SetCloseAction. The sync flag is passed on as given.
    /// </summary>
    public class PopupContext : SimpleContext, IPopupContext
    {
        private Action<bool> _closeAction;

        public PopupContext()
        {
        }

        void IPopupContext.SetCloseAction(Action<bool> action)
        {
            _closeAction = action;
        }

        public void Close(bool sync = false)
        {
            if (_closeAction != null)
                _closeAction(sync);
        }

        public virtual void ClosePopup()
        {
            Close(false);
        }

        public virtual void OnClosed()
        {
        }
    }

    /// <summary>
    /// Same close handling as PopupContext, but built on RefreshableContext, so the popup refreshes
    /// from the user's data.
    /// </summary>
    public class PopupContextRefreshable : RefreshableContext, IPopupContext
    {
        private Action<bool> _closeAction;

        public PopupContextRefreshable()
        {
        }

        void IPopupContext.SetCloseAction(Action<bool> action)
        {
            _closeAction = action;
        }

        public void Close(bool sync = false)
        {
            if (_closeAction != null)
                _closeAction(sync);
        }

        public virtual void ClosePopup()
        {
            Close(false);
        }

        public virtual void OnClosed()
        {
        }
    }
}
