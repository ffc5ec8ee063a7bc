/*
 * Turns a PvP quest completion into progress data: the points gathered, a progress value measured
 * against the step-bonus thresholds and one item per range.
 */
using System.Linq;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.PVPQuest
{
	public class PvpQuestProgressContext : SimpleContext
	{
		public readonly StringProperty TotalCollected = new StringProperty();
		public readonly DoubleProperty ProgressValue = new DoubleProperty();
		public readonly Collection<PvpProgressItemContext> RangeItemsList = new Collection<PvpProgressItemContext>();

		public void Set(QuestState questState)
		{
			// Leaves every property unchanged unless the first completion carries PvP data.
			if (questState != null && questState.Completions != null && questState.Completions[0].PvP != null)
			{
				QuestCompletionPvP completion = questState.Completions[0].PvP;
				TotalCollected.Set(completion.PointsGathered);
				ProgressValue.Set(GlobalEventsHelper.GetRangeProgressValue(completion.Bonuses.Select((StepBonuses b) => b.Points).ToList(), completion.PointsGathered));
				RangeItemsList.Set(PvpQuestHelper.GetProgressItemParamsList(completion));
			}
		}

		public static float GetCollectionProgressValue(QuestCompletionPvP completion)
		{
			// Progress is points gathered divided by the points of the last step bonus, capped at
			// 1: 250 of 1000 gives 0.25, and 1500 gives 1.
			StepBonuses stepBonuses = completion.Bonuses == null ? null : completion.Bonuses.LastOrDefault();
			long maxPoints = ((completion.Bonuses == null || stepBonuses == null) ? 0 : stepBonuses.Points);
			float progress = (float)completion.PointsGathered / (float)maxPoints;
			// With no bonuses maxPoints is 0, so positive points divide to infinity and are capped
			// to 1, while zero points give NaN, which this negated comparison returns unchanged.
			if (!(progress > 1f))
			{
				return progress;
			}
			return 1f;
		}
	}
}
