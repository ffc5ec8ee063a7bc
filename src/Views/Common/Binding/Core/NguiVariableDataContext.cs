/*
 * Data context whose IContext can be replaced through SetContext, pushing the change to the
 * bindings under it: a null context resets each binding, a non-null one makes each re-resolve.
 * Bindings on this GameObject and its children, inactive ones included, are collected on first use
 * and rescanned only when UpdateBindingsOnContextUpdate is true.
 */
using Assets.ViewModel.Common.Contextes.Core;
using System.Collections.Generic;

namespace Assets.Views.Common.Binding.Core
{
    public class NguiVariableDataContext : NguiDataContext
    {
        private List<NguiBaseBinding> _bindings;

        protected virtual bool UpdateBindingsOnContextUpdate
        {
            get { return false; }
        }

        public virtual void SetContext(IContext c)
        {
            if (Context == c && !UpdateBindingsOnContextUpdate)
                return;
            Context = c;
            // Bindings keep this component, not the IContext, so re-running them picks up the new
            // context.
            UpdateContext();
        }

        protected virtual void UpdateContext()
        {
            UpdateBindings();
            if (Context == null)
            {
                foreach (var binding in _bindings)
                    binding.ResetContext();
            }
            else
            {
                foreach (var binding in _bindings)
                    binding.UpdateContext();
            }
        }

        private void UpdateBindings()
        {
            var first = _bindings != null;
            if(_bindings == null)
                _bindings = new List<NguiBaseBinding>();
            if (!first || UpdateBindingsOnContextUpdate)
            {
                _bindings.Clear();
                GetComponentsInChildren(true, _bindings);
            }
        }
    }
}
