using System.Collections.Generic;

namespace Assets.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// A slot holding a child context that can be swapped; bindings that went through it are
    /// told when the child changes.
    /// </summary>
    public abstract class VariableContext : Context, IDynamicContext
    {
        private readonly List<IBinding> _dependencies = new List<IBinding>();

        public event VariableContextChangeDelegate OnChange;

        public abstract Context BaseValue { get; }

        public void AddBindingDependency(IBinding binding)
        {
            if (binding != null && !_dependencies.Contains(binding))
                _dependencies.Add(binding);
        }

        /// <summary>
        /// Forgets the bindings without updating them, before a view swaps the child's template.
        /// </summary>
        public void ClearBindingDependencies()
        {
            _dependencies.Clear();
        }

        /// <summary>
        /// Returns the bindings to update and forgets them; they register again when they rebind.
        /// </summary>
        protected IBinding[] GetDependenciesAndCleanup()
        {
            var result = _dependencies.ToArray();
            _dependencies.Clear();
            return result;
        }

        protected void InvokeOnChange()
        {
            if (OnChange != null)
                OnChange();
        }
    }
}
