/*
 * Adds a typed context to map item views, keeping the typed and base Context in step and
 * re-binding the view whenever the context is replaced.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
    public abstract class GlobalMapItemView<TContext> : GlobalMapItemView where TContext : class, IContext
    {
        public new TContext Context { get; private set; }

        public void SetContext(TContext context)
        {
            // Compared by reference; a null context is allowed and leaves the view unbound.
            if (Context == context)
            {
                return;
            }
            UnbindInternal();
            Context = context;
            base.Context = context;
            UpdateContext();
            // A disabled view is bound later by OnEnable.
            if (enabled)
            {
                BindInternal();
            }
        }
    }
}
