/*
 * Tracks an on/off flag for a context and cascades it to a ContextChildren collection built for
 * this instance. Enabling runs OnEnabled and then enables the children. Disabling reverses that
 * order, so the children go down before the parent's OnDisabled hook.
 */
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Common.Contextes
{
	public abstract class SimpleContext : Context
	{
		private bool _enabled;
		private readonly ContextChildren _children;

		protected SimpleContext()
		{
			_children = new ContextChildren(this);
		}

		protected virtual void OnEnabled()
		{
		}

		protected virtual void OnDisabled()
		{
		}

		protected virtual void EnableChildren()
		{
			_children.Enable();
		}

		protected virtual void DisableChildren()
		{
			_children.Disable();
		}

		public sealed override bool Enabled
		{
			get { return _enabled; }
		}

		protected sealed override void EnableImpl()
		{
			if (_enabled) return;
			_enabled = true;
			OnEnabled();
			EnableChildren();
		}

		protected sealed override void DisableImpl()
		{
			if (!_enabled) return;
			_enabled = false;
			DisableChildren();
			OnDisabled();
		}
	}
}
