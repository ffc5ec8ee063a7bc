using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    /// <summary>
    /// Tournament points of one tournament quest, by kind of statistics.
    /// </summary>
    public class TournamentStatistics
    {
        [Json("q")]
        public int QuestId;
        [Json("p")]
        public List<TournamentStatisticsItem> Points;
    }
}
