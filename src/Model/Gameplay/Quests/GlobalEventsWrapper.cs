using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Quests
{
    public class GlobalEventsWrapper : GlobalEventsWrapperReadOnly
    {
        public GlobalEventsWrapper(User user)
            : base(user)
        {
        }

        /// <summary>
        /// Must be called before a fresh pass of Cache, because Cache never overwrites a slot that
        /// is already filled.
        /// </summary>
        public void ClearCache()
        {
            GlobalMission = null;
            PvP = null;
            Treasure = null;
            GiftDiscount = null;
            Tournaments = null;
            _tournamentQuests.Clear();
            StaticDiscounts.Clear();
        }

        private readonly Dictionary<QuestState, Quest> _tournamentQuests = new Dictionary<QuestState, Quest>();

        /// <summary>
        /// A hit on the dragon's monster counts for each running tournament that weighs killing
        /// it: the points times the weight go to the user's gathered points until the server's
        /// own count comes back.
        /// </summary>
        public void DragonMonsterHit(double points)
        {
            if (Tournaments == null)
                return;
            foreach (var state in Tournaments)
            {
                var weight = _tournamentQuests[state].StatisticsWeights.FirstOrDefault(w => w.StatsType == TournamentStatsType.DragonMonsterKilled);
                if (weight == null)
                    continue;
                var tournament = state.Completions.First(c => c.Tournament != null).Tournament;
                if (tournament.GatheredUserPoints == null)
                    tournament.GatheredUserPoints = new List<TournamentStatisticsItem>();
                var gathered = tournament.GatheredUserPoints.FirstOrDefault(p => p.StatsType == TournamentStatsType.DragonMonsterKilled);
                if (gathered == null)
                    tournament.GatheredUserPoints.Add(gathered = new TournamentStatisticsItem { StatsType = TournamentStatsType.DragonMonsterKilled });
                gathered.Value += points * weight.Value;
            }
        }

        /// <summary>
        /// Only the first state seen for each category is kept; later quests of the same category
        /// are ignored.
        /// </summary>
        public void Cache(Quest quest, QuestState state)
        {
            if (GlobalMission == null && quest.CategoryId == QuestCategoryId.GlobalMission)
            {
                GlobalMission = state;
            }

            if (PvP == null && quest.CategoryId == QuestCategoryId.PvP)
            {
                PvP = state;
            }

            if (Treasure == null && quest.CategoryId == QuestCategoryId.Treasure)
            {
                Treasure = state;
            }

            if (GiftDiscount == null && quest.CategoryId == QuestCategoryId.GiftDiscount)
            {
                GiftDiscount = state;
            }

            // A tournament is a quest whose state carries tournament progress and whose
            // prototype weighs the statistics.
            if (quest.StatisticsWeights != null && state.Completions != null && state.Completions.Any(c => c.Tournament != null))
            {
                if (Tournaments == null)
                    Tournaments = new List<QuestState>();
                Tournaments.Add(state);
                _tournamentQuests[state] = quest;
            }

            if (quest.GlobalEventStaticDiscountData != null && quest.GlobalEventStaticDiscountData.TypeIds != null && state.TimeDeadline != null)
                StaticDiscounts.Add(quest, state.TimeDeadline.Value);
        }
    }
}
