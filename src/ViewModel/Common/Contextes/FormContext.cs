namespace Assets.ViewModel.Common.Contextes
{
    using Core;

    /// <summary>
    /// State can be replaced through the untyped RawState. A value of the wrong type throws
    /// InvalidCastException, while null passes the cast.
    /// </summary>
    public abstract class FormContext<TState> : FormContext, IFormContextWithState
        where TState : class, new()
    {
        protected FormContext()
        {
        }

        object IFormContextWithState.RawState
        {
            get { return CurrentState; }
            set { CurrentState = (TState)value; OnStateChanged(); }
        }

        public TState CurrentState { get; set; }

        /// <summary>
        /// Called after the form's opening hands in a state through RawState.
        /// </summary>
        protected virtual void OnStateChanged()
        {
        }

        /// <summary>
        /// CurrentState may be null until this runs. Call it before reading the state to get a
        /// default instance.
        /// </summary>
        protected void CheckEmptyState()
        {
            if (CurrentState == null)
                CurrentState = new TState();
        }
    }

    public abstract class FormContext : RefreshableContext
    {
        public readonly BoolProperty CanGoBack = new BoolProperty();
        public readonly BoolProperty CanClose = new BoolProperty();
        public readonly StringProperty TitleText = new StringProperty();
        public readonly StringProperty HelpText = new StringProperty();

        protected FormContext()
        {
        }

        public virtual void OnCloseClick()
        {
            AppViewModel.Forms.Close();
        }

        public virtual void OnBackClick()
        {
            // Back does nothing when the click only closed an open popup, or while the waiting
            // view is shown.
            if (AppViewModel.CloseOpenedPopupOnBackClick() || AppViewModel.MainScene.Context.WaitingViewActive)
                return;

            AppViewModel.Forms.OpenPrevious();
        }
    }
}
