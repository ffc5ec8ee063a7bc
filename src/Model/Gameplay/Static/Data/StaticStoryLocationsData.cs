/*
 * Finds a story step in two stages, first by story id and then by step id. It returns null when
 * either id has no match. SingleOrDefault throws if two stories share the id, or two steps in one
 * story share it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticStoryLocationsData
	{
		public List<RaidLocationStoryType> RaidLocationStoryTypes;

		public RaidLocationStoryTypeStep GetStoryStep(int storyId, int stepId)
		{
			RaidLocationStoryType storyType = RaidLocationStoryTypes.SingleOrDefault(s => s.StoryId == storyId);
			if (storyType == null)
			{
				return null;
			}

			return storyType.Steps.SingleOrDefault(s => s.StepId == stepId);
		}
	}
}
