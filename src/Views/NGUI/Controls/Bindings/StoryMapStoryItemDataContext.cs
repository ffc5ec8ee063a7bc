/*
 * Supplies story map item contexts by wrapping the parent context's SideMissions items in a
 * read-only collection for the base data context.
 */
using System.Collections.ObjectModel;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Forms.Radar;

namespace Assets.Views.NGUI.Controls.Bindings
{
	public class StoryMapStoryItemDataContext : StoryMapItemDataContext
	{
		protected override ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext)
		{
			return new ReadOnlyCollection<StoryMapItemContext>(parentContext.SideMissions.Items);
		}
	}
}
