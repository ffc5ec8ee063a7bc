using Assets.ViewModel.Base;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.Views.Common;

namespace Assets.Views.Base.Common
{
    /// <summary>
    /// A full-screen form that FormManager opens from its prefab. Opening hands the state to a
    /// context that takes one, then shows the form, so the context is enabled with its state.
    /// </summary>
    public abstract class Form<TContext> : BaseView<TContext>, IForm
        where TContext : IContext, new()
    {
        public abstract FormType Type { get; }

        public virtual bool IsPage
        {
            get { return false; }
        }

        public bool IsOpened { get; private set; }

        public void Open(FormOpenMethod method, object state)
        {
            // Hidden first, so that a form shown on creation re-enables its context with the state.
            gameObject.SetActive(false);
            var withState = Context as IFormContextWithState;
            if (withState != null)
                withState.RawState = state;
            IsOpened = true;
            // Before the context's enable: what OnOpened hands it (the black market's header
            // context) is read by its first refresh.
            OnOpened();
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The context is enabled only while the form is opened: the form is shown once on creation,
        /// before Open hands its state over, and its context's first enable must see that state.
        /// </summary>
        protected override void EnableContext()
        {
            if (IsOpened)
                base.EnableContext();
        }

        public void Close(FormOpenMethod method)
        {
            var wasOpened = IsOpened;
            IsOpened = false;
            gameObject.SetActive(false);
            if (wasOpened)
                OnClosed();
        }

        public object GetRootContextState()
        {
            var withState = Context as IFormContextWithState;
            return withState == null ? null : withState.RawState;
        }

        protected virtual void OnOpened()
        { }

        protected virtual void OnClosed()
        { }

        /// <summary>
        /// Told by a form animation when it starts and ends; forms shown without one get neither.
        /// </summary>
        protected virtual void OnAnimationStarted()
        { }

        protected virtual void OnAnimationEnded()
        { }
    }

    /// <summary>
    /// A form opened on top of the current one; going back returns to the one below.
    /// </summary>
    public abstract class Page<TContext> : Form<TContext>
        where TContext : IContext, new()
    {
        public override bool IsPage
        {
            get { return true; }
        }
    }
}
