/*
 * Base for sector building views that receive their context and parent sector binding through
 * SetContext. A new context runs the OnContextChanged hook and then UpdateContext. If the parent
 * view changed, OnParentViewChanged runs last, so that hook sees both new values.
 * ResetBindingsCache makes the next context update rebuild bindings, and EnableContext clears that
 * request after the base class has run.
 */
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Stormfall.MainScene.Sector;

namespace Assets.Views.Controls.MainScene.Sector.Building
{
	public class SectorBuildingDataContext : NguiVariableDataContext
	{
		public SectorBinding ParentView { get; private set; }
		private bool _resetBindings;

		protected override bool UpdateBindingsOnContextUpdate
		{
			get { return _resetBindings; }
		}

		public void SetContext(IContext context, SectorBinding parentView)
		{
			var parentViewChanged = false;

			// A null parentView keeps the current one.
			if (parentView != null && ParentView != parentView)
			{
				ParentView = parentView;
				parentViewChanged = true;
			}
			
			if (Context != context)
			{
				Context = context;
				OnContextChanged();
				UpdateContext();
			}

			if (parentViewChanged)
			{
				OnParentViewChanged();
			}
		}

		protected virtual void OnContextChanged()
		{
			
		}

		protected virtual void OnParentViewChanged()
		{
			
		}

		protected void ResetBindingsCache()
		{
			_resetBindings = true;
		}

		protected override void EnableContext()
		{
			base.EnableContext();
			_resetBindings = false;
		}
	}
}
