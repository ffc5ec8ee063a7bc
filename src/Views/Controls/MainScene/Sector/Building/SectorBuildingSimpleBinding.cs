/*
 * Invokes the bound command whenever ColliderHandler reports a click, subscribing on awake and
 * unsubscribing on destroy; without a handler it does nothing.
 */
using Assets.Views.Common.Binding.Commands;

namespace Assets.Views.Controls.MainScene.Sector.Building
{
	public class SectorBuildingSimpleBinding : NguiCommandBinding
	{
		public DragHandler ColliderHandler;

		protected override void OnAwake()
		{
			if (ColliderHandler != null)
			{
				ColliderHandler.Clicked += InvokeCommand;
			}
		}

		protected override void OnDestroyed()
		{
			if (ColliderHandler != null)
			{
				ColliderHandler.Clicked -= InvokeCommand;
			}
		}		
	}
}
