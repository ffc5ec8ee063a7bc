/*
 * Bind looks up the bool property at Path and subscribes OnChange to it, and Unbind drops it again
 * through Unsubscribe. On each change the current value goes to the subclass first, then the base
 * OnChange runs.
 */
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;

namespace Assets.Views.Common.Binding.UI
{
    /// <summary>
    /// Binds Path to a bool property and hands each value to ApplyNewValue.
    /// </summary>
    public abstract class NguiBooleanBinding : NguiBinding
    {
        private Property<bool> _property;

        protected override void Bind()
        {
            _property = FindProperty<bool>(Path);
            if (_property != null)
                _property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
        }

        protected override void OnChange()
        {
            // While no property is bound, the subclass is skipped but the base handler still runs.
            if (_property != null)
                ApplyNewValue(_property.Value);
            base.OnChange();
        }

        protected abstract void ApplyNewValue(bool newValue);
    }
}
