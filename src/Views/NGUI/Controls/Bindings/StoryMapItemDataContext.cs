using System.Collections.ObjectModel;
using Assets.ViewModel.Forms.Radar;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls;

namespace Assets.Views.NGUI.Controls.Bindings
{
	/// <summary>
	/// A story map item: takes the item context at its index from its list of the map's context.
	/// </summary>
	public abstract class StoryMapItemDataContext : NguiItemDataContext
	{
		public DragHandler Handler;

		protected abstract ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext);

		public void SetView(StoryMapView view, int index)
		{
			SetIndex(index);
			var items = view == null || view.Context == null ? null : GetContext(view.Context);
			SetContext(items != null && index >= 0 && index < items.Count ? items[index] : null);
		}
	}
}
