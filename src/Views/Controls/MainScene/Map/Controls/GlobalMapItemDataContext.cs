/*
 * Data context for map items that carries their owning items controller. Initialize stores the
 * controller before calling the OnIntializing hook. Every context update runs the base update and
 * then the OnContextUpdated hook.
 */
using Assets.Views.Common.Binding.Core;

namespace Assets.Views.Controls.MainScene.Map.Controls
{
	public class GlobalMapItemDataContext : NguiVariableDataContext
	{
		public GlobalMapItemsController Controller { get; private set; }

		public void Initialize(GlobalMapItemsController controller)
		{
			Controller = controller;

			OnIntializing();
		}

		protected override sealed void UpdateContext()
		{
			base.UpdateContext();

			OnContextUpdated();
		}

		protected virtual void OnContextUpdated()
		{
		}

		protected virtual void OnIntializing()
		{
		}
	}
}
