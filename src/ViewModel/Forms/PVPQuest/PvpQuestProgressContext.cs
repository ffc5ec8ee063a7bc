/*
 * Builds the progress bar from the first PvP completion of a quest state: the points collected, a
 * progress value measured against the bonus point thresholds, and one item per range. The static
 * GetCollectionProgressValue gives a simpler ratio of the points collected to the last bonus,
 * capped at 1.
 */
using System.Linq;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.PVPQuest
{
    public class PvpQuestProgressContext : SimpleContext
    {
        public readonly StringProperty TotalCollected = new StringProperty();

        public readonly DoubleProperty ProgressValue = new DoubleProperty();

        public readonly Collection<PvpProgressItemContext> RangeItemsList = new Collection<PvpProgressItemContext>();

        public void Set(QuestState questState)
        {
            if (questState == null || questState.Completions == null || questState.Completions[0].PvP == null)
                return;

            var completion = questState.Completions[0].PvP;

            TotalCollected.Set(completion.PointsGathered);

            // The thresholds are each bonus's Points in list order, checked against the points
            // gathered.
            ProgressValue.Set(GlobalEventsHelper.GetRangeProgressValue(completion.Bonuses.Select(b => b.Points).ToList(), completion.PointsGathered));
            RangeItemsList.Set(PvpQuestHelper.GetProgressItemParamsList(completion));
        }

        /// <summary>
        /// For example, with a last bonus of 200 points, 150 gathered gives 0.75 and 250 gathered
        /// gives 1. With no bonuses the divisor is 0, and float division turns any positive total
        /// into infinity, which is then capped to 1.
        /// </summary>
        public static float GetCollectionProgressValue(QuestCompletionPvP completion)
        {
            var lastBonus = completion.Bonuses == null ? null : completion.Bonuses.LastOrDefault();
            var maxBonus = completion.Bonuses == null || lastBonus == null ? 0 : lastBonus.Points;
            var progress = completion.PointsGathered/(float) maxBonus;

            return progress > 1 ? 1 : progress;
        }
    }
}
