/*
 * Item context that ignores a repeated SetContext with the same context unless forced. On a change
 * it calls UpdateContext and re-executes the BaseLayout2 found on this object in Awake. Clicks are
 * handled as no-ops.
 */
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls.Layouts;

namespace Assets.Views.Common.Binding.Collections
{
	public class ItemDataContext : NguiItemDataContext
	{
		private bool _contextDirty;
		private BaseLayout2 _layout;

		protected void Awake()
		{
			_layout = GetComponent<BaseLayout2>();
		}

		public override void SetContext(IContext c)
		{
			SetContext(c, false);
		}

		public void SetContext(IContext c, bool force)
		{
			// The same-reference check is skipped when force is true, so the layout is rebuilt
			// anyway.
			if (Context == c && !force)
				return;

			Context = c;
			UpdateContext();

			if (_layout != null)
				_layout.Execute();
		}

		protected virtual void OnEnable()
		{
			if (_contextDirty)
			{
				UpdateContext();
				_contextDirty = false;
			}
		}

		protected override void OnClick()
		{
			
		}
	}
}
