/*
 * Builds the story map. It creates one level-up item for each level from 1 to the static maximum.
 * Under each level it adds side mission items for the current story's steps whose start level
 * matches. The lists are built only on a refresh that finds the side mission list empty, so later
 * refreshes keep the same item objects. LastUnlockedItem ends as the highest level whose new item
 * reports Opened.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.SideMissions;

namespace Assets.ViewModel.Forms.Radar
{
	public class StoryMapContext : RefreshableContext
	{
		public readonly Collection<StoryMapItemContext> LevelUpMissions = new Collection<StoryMapItemContext>();

		public readonly Collection<StoryMapItemContext> SideMissions = new Collection<StoryMapItemContext>();

		public StoryMapContext()
		{
		}

		public int LastUnlockedItem { get; private set; }

		protected override void Refresh(UserReadContext user)
		{
			// When the current story is missing or has no steps, the side mission list stays
			// empty. The lists are then rebuilt on every refresh.
			bool noSideMissions = this.SideMissions.Count == 0;
			if (noSideMissions)
			{
				List<StoryMapItemContext> levelUpMissions = new List<StoryMapItemContext>();
				List<StoryMapItemContext> sideMissions = new List<StoryMapItemContext>();
				int raidLevelupLocationMaxLevel = StaticData.Current.RaidLevelupLocationMaxLevel;
				int storyId;
				int currentStep;
				SideMissionContext.GetCurrentStory(out storyId, out currentStep);
				RaidLocationStoryType storyType = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault((RaidLocationStoryType type) => type.StoryId == storyId);
				// Stays 0 when no level item reports Opened.
				this.LastUnlockedItem = 0;
				for (int i = 1; i <= raidLevelupLocationMaxLevel; i++)
				{
					StoryMapItemContext storyMapItemContext = new StoryMapItemContext(i);
					levelUpMissions.Add(storyMapItemContext);
					bool isOpened = storyMapItemContext.State.Value == (int)StoryMapItemContext.MapItemState.Opened;
					if (isOpened)
					{
						this.LastUnlockedItem = i;
					}
					bool noStoryType = storyType == null;
					if (!noStoryType)
					{
						sideMissions.AddRange(from step in storyType.Steps
						where step.StartLevel == i
						select new StoryMapItemContext(user, i, step.StoryId, step.StepId));
					}
				}
				this.LevelUpMissions.Set(levelUpMissions);
				this.SideMissions.Set(sideMissions);
			}
		}
	}
}
