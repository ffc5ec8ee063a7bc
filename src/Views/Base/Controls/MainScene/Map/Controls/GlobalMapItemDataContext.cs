/*
 * Gives map item views the controller that created them, plus two hooks: one that runs right after
 * Initialize stores the controller, and one after every context update.
 */
using Assets.Views.Common.Binding.Core;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
    public class GlobalMapItemDataContext : NguiVariableDataContext
    {
        public GlobalMapItemsController Controller { get; private set; }

        public void Initialize(GlobalMapItemsController controller)
        {
            Controller = controller;
            OnIntializing();
        }

        /// <summary>
        /// Sealed so that subclasses react through OnContextUpdated, which always runs after the
        /// base update.
        /// </summary>
        protected sealed override void UpdateContext()
        {
            base.UpdateContext();
            OnContextUpdated();
        }

        protected virtual void OnContextUpdated() { }
        protected virtual void OnIntializing() { }
    }
}
