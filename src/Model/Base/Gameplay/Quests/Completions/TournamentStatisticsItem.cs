using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    /// <summary>
    /// One kind of tournament statistics with its value: the points gathered for it, or its weight
    /// in a tournament quest's rules.
    /// </summary>
    public class TournamentStatisticsItem
    {
        [Json("t")] public TournamentStatsType StatsType;
        [Json("v")] public double Value;
    }
}
