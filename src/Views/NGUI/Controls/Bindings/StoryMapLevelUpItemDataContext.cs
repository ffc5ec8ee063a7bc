using System.Collections.ObjectModel;
using Assets.ViewModel.Forms.Radar;

namespace Assets.Views.NGUI.Controls.Bindings
{
	public class StoryMapLevelUpItemDataContext : StoryMapItemDataContext
	{
		protected override ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext)
		{
			// Level-up items bind to the level-up missions list of the parent context.
			return new ReadOnlyCollection<StoryMapItemContext>(parentContext.LevelUpMissions.Items);
		}
	}
}
