namespace Assets.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// Holds one child context and passes enable and disable on to it. The child is active only
    /// while this holder is enabled.
    /// </summary>
    public class VariableContext<T> : VariableContext
        where T : Context
    {
        private bool _enabled;
        private T _value;

        public VariableContext(T value)
        {
            _value = value;
        }

        public VariableContext(T value, VariableContextChangeDelegate onChange) : this(value)
        {
            OnChange += onChange;
        }

        public sealed override Context BaseValue
        {
            get { return _value; }
        }

        public T Value
        {
            get { return _value; }
        }

        public override bool Enabled
        {
            get { return _enabled; }
        }

        protected sealed override void EnableImpl()
        {
            if (_enabled)
                return;

            _enabled = true;
            if (_value != null)
                ((IContext)_value).Enable();
        }

        protected sealed override void DisableImpl()
        {
            if (!_enabled)
                return;

            _enabled = false;
            if (_value != null)
                ((IContext)_value).Disable();
        }

        public void SetValue(T value)
        {
            if (_value == value)
                return;

            var toNotify = GetDependenciesAndCleanup();

            // The old child is disabled before the new one is enabled, so the two are never active
            // at the same time.
            if (_enabled && _value != null)
                ((IContext)_value).Disable();

            _value = value;

            if (_enabled && _value != null)
                ((IContext)_value).Enable();

            InvokeOnChange();

            foreach (var binding in toNotify)
            {
                // The cast uses Unity's overloaded null check, so bindings on destroyed objects
                // are skipped. Bindings that do not derive from UnityEngine.Object cast to null
                // and are skipped too.
                if (binding != null && binding as UnityEngine.Object != null)
                    binding.UpdateContext();
            }
        }
    }
}
