/*
 * Binding component that disables a target context while this component is disabled and restores
 * the context when it is re-enabled. Bind resolves the target context from Path and subscribes to
 * a bool signal. If the signal changes while the component is disabled, _reseted is set, and the
 * next OnEnabled then leaves the target alone.
 */
using Assets.Views.Common.Binding.Core;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Controls.MainScene
{
    public class ContextDisablerHelper : NguiBinding
    {
        public BindingPath SignalPath;

        private IContext _target;
        private Property<bool> _signal;

        private bool _reseted;
        private bool _originalEnabled;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();

            RegisterPath(ref SignalPath);
        }

        protected override void Bind()
        {
            _target = ContextHelper.FindInnerContext(GetContext(Path), Path, this);
            _signal = FindProperty<bool>(SignalPath);

            if (_signal != null)
            {
                _signal.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            _target = null;
            Unsubscribe(ref _signal);
        }

        protected override void OnChange()
        {
            if (!enabled)
            {
                _reseted = true;
            }

            base.OnChange();
        }

        protected void OnDisable()
        {
            if (_target == null || !_target.Enabled)
            {
                return;
            }

            // Records that this component turned the target off. OnEnabled re-enables the target
            // only in that case, and not when the target was already disabled.
            _originalEnabled = true;
            _target.Disable();
        }

        protected override void OnEnabled()
        {
            if (_target != null && !_reseted && _originalEnabled)
            {
                _target.Enable();
            }

            // Both flags are cleared on every enable, so each disable cycle starts fresh.
            _reseted = false;
            _originalEnabled = false;
        }
    }
}
