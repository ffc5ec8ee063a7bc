/*
 * Binds to an inner context found by Path and mirrors this component's enabled state onto it.
 * Disabling the component disables the context if it was enabled. Re-enabling restores the context
 * only if this component turned it off and the SignalPath bool did not change while the component
 * was disabled.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;

namespace Assets.Views.Base.Common.Misc.Managing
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
			_signal = this.FindProperty<bool>(SignalPath);
			if (_signal != null)
			{
				_signal.OnChange += OnChange;
			}
		}

		protected override void Unbind()
		{
			_target = null;
			this.Unsubscribe(ref _signal);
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
			// Records that this component turned the context off, so OnEnabled re-enables only
			// that case.
			_originalEnabled = true;
			_target.Disable();
		}

		protected override void OnEnabled()
		{
			if (_target != null && !_reseted && _originalEnabled)
			{
				_target.Enable();
			}
			// Both flags are cleared on every enable, so each disable/enable cycle starts fresh.
			_reseted = false;
			_originalEnabled = false;
		}
	}
}
