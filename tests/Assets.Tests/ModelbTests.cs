/*
 * Checks how GlobalEventsWrapper turns cached global-event quests into tournaments and static
 * discounts. A dragon hit is scored by each tournament's weights, and ClearCache drops everything.
 * The test fixes the server clock first because discount activity is judged against it. It then
 * caches quests made by the two helpers and reads the results back.
 */
using System;
using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Data;
using Xunit;

namespace Assets.Tests
{
    public class ModelbTests
    {
        /// <summary>
        /// The global events are cached from the opened quests as the quest wrapper does: a dragon
        /// hit counts, times its weight, only for the tournaments that weigh killing the monster;
        /// a discount event is listed at once but lowers prices only from its start.
        /// </summary>
        [Fact]
        public void GlobalEventsCountDragonHitsAndRunningDiscounts()
        {
            var now = new DateTime(2030, 1, 10, 12, 0, 0, DateTimeKind.Utc);
            // AppModel.ServerTime is shared state. The discount start times below are set relative
            // to this value.
            AppModel.ServerTime.UtcNow = now;
            var events = new GlobalEventsWrapper(null);

            var dragonTournament = Tournament(TournamentStatsType.DragonMonsterKilled, 2);
            var pvpTournament = Tournament(TournamentStatsType.PvP, 1);
            events.Cache(dragonTournament.Key, dragonTournament.Value);
            events.Cache(pvpTournament.Key, pvpTournament.Value);
            events.Cache(Discount(StaticDiscountTypeId.Boosters, 20), new QuestState { TimeOpened = now.AddDays(-1), TimeStarted = now.AddHours(-1), TimeDeadline = now.AddDays(1) });
            events.Cache(Discount(StaticDiscountTypeId.Gems, 30), new QuestState { TimeOpened = now.AddDays(-1), TimeStarted = now.AddHours(1), TimeDeadline = now.AddDays(1) });

            // Only the dragon tournament weighs this stat: a hit of 5 times weight 2 gives 10.
            events.DragonMonsterHit(5);

            // Both quests count as tournaments, even though only one scored the hit.
            Assert.Equal(2, events.Tournaments.Count);
            Assert.Equal(10, dragonTournament.Value.Completions[0].Tournament.GatheredUserPoints[0].Value);
            // The PvP tournament's points stay unset rather than zero.
            Assert.Null(pvpTournament.Value.Completions[0].Tournament.GatheredUserPoints);

            // The boosters discount started an hour ago, so its 20 percent applies.
            Assert.Equal(20, events.StaticDiscounts.Boosters);
            Assert.NotNull(events.StaticDiscounts.Get(StaticDiscountTypeId.Gems));
            // The gems discount starts in an hour. It is listed already but lowers nothing yet.
            Assert.Equal(0, events.StaticDiscounts.Gems);
            // A type that no cached quest names has no entry.
            Assert.Null(events.StaticDiscounts.Get(StaticDiscountTypeId.BlackMarket));

            events.ClearCache();
            // After clearing, the tournaments list is null rather than empty.
            Assert.Null(events.Tournaments);
            Assert.Null(events.StaticDiscounts.Get(StaticDiscountTypeId.Boosters));
        }

        /// <summary>
        /// Builds a quest that weighs a single stat type, paired with a state holding one
        /// tournament completion whose points start unset.
        /// </summary>
        private static KeyValuePair<Quest, QuestState> Tournament(TournamentStatsType weighed, double weight)
        {
            var quest = new Quest { StatisticsWeights = new List<TournamentStatisticsItem> { new TournamentStatisticsItem { StatsType = weighed, Value = weight } } };
            var state = new QuestState { Completions = new List<QuestCompletion> { new QuestCompletion { Tournament = new QuestCompletionTournament() } } };
            return new KeyValuePair<Quest, QuestState>(quest, state);
        }

        /// <summary>
        /// Builds a discount quest covering one type. The caller supplies the state and its times.
        /// </summary>
        private static Quest Discount(StaticDiscountTypeId typeId, double percent)
        {
            return new Quest
            {
                GlobalEventStaticDiscountData = new GlobalEventStaticDiscountData
                {
                    TypeIds = new List<int> { (int)typeId },
                    DiscountValue = percent
                }
            };
        }
    }
}
