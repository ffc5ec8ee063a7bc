/*
 * Serialized PvP quest progress: the points the user gathered, the user's league, and a list of
 * steps. Each step pairs a points value with its QuestBonuses. The StepBonuses constructor only
 * stores its two arguments.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Completions
{
    public class StepBonuses
    {
        [Json("p")]
        public long Points;

        [Json("b")]
        public QuestBonuses Bonuses;

        public StepBonuses(long points, QuestBonuses bonuses)
        {
            this.Points = points;
            this.Bonuses = bonuses;
        }
    }

    public class QuestCompletionPvP
    {
        [Json("g")]
        public long PointsGathered;

        [Json("b")]
        public List<StepBonuses> Bonuses;

        [Json("l")]
        public int UserLeague;
    }

}
