/*
 * Component holding the IContext that bindings below it resolve paths against, with protected
 * helpers that enable or disable that context only when this component holds it and one is set.
 */
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Common.Binding.Core
{
    public abstract class NguiDataContext : MonoBehaviour
    {
        protected NguiDataContext()
        { }

        public IContext Context { get; protected set; }

        public bool ContextEnabled { get { return Context != null && Context.Enabled; } }

        public virtual bool HoldsContext { get { return true; } }

        protected virtual void EnableContext()
        {
            if(HoldsContext && Context != null)
                ((IContext)Context).Enable();
        }

        protected void DisableContext()
        {
            if(HoldsContext && Context != null)
                Context.Disable();
        }
    }
}
