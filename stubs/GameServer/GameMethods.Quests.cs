// A stand-in for the game's server: quests, daily quests, events and their ratings, loyalty, treasure box and news.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Ratings.Tournaments;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.LoyalityProgram.Commands;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings.GlobalMission;
using Assets.Model.Gameplay.Ratings.PvP;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization.Json2;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    public sealed partial class GameMethods
    {
        private List<Quest> _signedInQuests;

        partial void RegisterQuests()
        {
            _signInParts.Add(result =>
            {
                if (result.IsNewUser)
                    StartQuestEvents(result.User.GameData.QuestData, result.ServerTime);
                // The list every area adds its quests to: the quests the user's states name.
                _signedInQuests = result.Quests;
                if (_data.Quests != null)
                    result.Quests.AddRange(_data.Quests);
                if (_data.GlobalMessages != null)
                    result.LastGlobalMessages.AddRange(_data.GlobalMessages);
            });

            UserCommand<AddCompletedWizardCmd.Input, Void>("AddCompletedWizard", (user, input) =>
            {
                var wizards = user.QuestData.WizardData ?? (user.QuestData.WizardData = new UserQuestDataWizard());
                foreach (var wizard in input.Wizards.Where(w => !wizards.CompletedWizards.Contains(w)))
                    wizards.CompletedWizards.Add(wizard);
                return null;
            });
            // The client takes the reward and drops the states itself.
            UserCommand<CloseQuestsCmd.Input, Void>("CloseQuests", (user, input) =>
            {
                foreach (var quest in input.Quests)
                    CloseUserQuest(user, quest.QuestId, quest.SelectableBonusesIds);
                return null;
            });
            // The client waits for the whole user to see the state gone and the reward.
            UserCommand<CloseQuestCmd.Input, Void>("CloseQuest", (user, input) =>
            {
                CloseUserQuest(user, input.QuestId, input.SelectableBonusesIds);
                return null;
            }, true);
            UserCommand<StartQuestCmd.Input, Void>("StartQuest", (user, input) =>
            {
                var state = UserQuestState(user, input.QuestId);
                if (state.StateId != QuestStateId.New && state.StateId != QuestStateId.Opened)
                    throw new ServerFault(ErrorCode.Generic_ObjectsDataMismatch, "Quest " + input.QuestId + " is already started");
                DateTime now = DateTime.UtcNow;
                state.StateId = QuestStateId.InProgress;
                state.TimeStarted = now;
                var daily = state.Completions == null ? null : state.Completions.FirstOrDefault(c => c.Daily != null);
                if (daily != null)
                    state.TimeDeadline = now.AddMinutes(daily.Daily.DurationMinutes);
                return null;
            }, true);
            // What the client saw done: the stand-in checks each quest in progress against its copy
            // of the user and the code the client names.
            UserCommand<TryCompleteQuestCmd.Input, bool>("TryCompleteQuest", (user, input) =>
                user.QuestData.OpenedStates.Where(s => s.StateId == QuestStateId.InProgress).ToList()
                    .Count(state => TryCompleteUserQuest(user, state, input)) > 0, true);
            UserCommand<BuyBoostCmd.Input, BuyBoostCmd.Output>("BuyBoost.DailyQuest", (user, input) =>
            {
                var state = UserQuestState(user, (int)input.ObjectId.GetValueOrDefault());
                if (state.StateId != QuestStateId.InProgress)
                    throw new ServerFault(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Quest not in progress");
                Pay(user, input.Price);
                CompleteUserQuest(state);
                return new BuyBoostCmd.Output { Price = input.Price };
            }, true);
            // A daily quest's boost is answered here, any other boost where the city registered it.
            var boost = _commands["BuyBoost"];
            _commands["BuyBoost"] = json =>
            {
                var request = Json2.DeserializeStr<RequestDto<BuyBoostCmd.Input>>(json);
                if (request.Value.TypeId == BoostTypeId.DailyQuest)
                    return _commands["BuyBoost.DailyQuest"](json);
                return boost(json);
            };
            UserCommand<OpenTreasureBoxCmd.Input, bool>("OpenTreasureBox", (user, input) =>
            {
                var state = user.QuestData.OpenedStates.FirstOrDefault(s => s.PrototypeId == input.PrototypeId
                    && IsQuestOf(s, QuestCategoryId.Treasure));
                if (state == null || input.BoxId < 1)
                    throw new ServerFault(ErrorCode.Treasure_InvalidBoxRequest, "No such treasure box");
                // One box an event: its prize is given and the event is over for the user.
                GiveQuestPrize(user, state.Bonuses ?? QuestOf(state.QuestId).Bonuses);
                user.QuestData.OpenedStates.Remove(state);
                return true;
            }, true);
            UserCommand<GiveLoyaltyProgramPrizeCmd.Input, GiveLoyaltyProgramPrizeCmd.Output>("LoyalityProgramManager.GiveLoyalityProgramPrize", (user, input) =>
            {
                var days = user.LoyalityProgramData == null ? null : user.LoyalityProgramData.DaysWithPrize;
                if (days == null || input.Days == null || input.Days.Count == 0)
                    throw new ServerFault(ErrorCode.LoyalityProgram_UserHasNoPrizes, "No loyalty prizes");
                var prizes = input.Days.Select(day => _data.Static.LoyaltyProgramData.LoyalityProgramDays.FirstOrDefault(d => d.Day == day)).ToList();
                if (prizes.Any(prize => prize == null || prize.Day > days.Length || !days[prize.Day - 1]))
                    throw new ServerFault(ErrorCode.LoyalityProgram_NoPrizeForSuchDay, "No prize for such day");
                var output = new GiveLoyaltyProgramPrizeCmd.Output { Resources = new Resources() };
                foreach (var prize in prizes)
                {
                    days[prize.Day - 1] = false;
                    GiveQuestPrize(user, prize.Prize.Resources, 0, prize.Prize.SkillPoints, prize.Prize.BlackMarketItems);
                    if (prize.Prize.Resources != null)
                        output.Resources.Add(prize.Prize.Resources);
                    output.SkillPoints += prize.Prize.SkillPoints;
                }
                output.UserBoughtItems = user.BlackMarketData.BlackMarketItems.GroupBy(i => (int)i.Id).ToDictionary(g => g.Key, g => g.Count());
                output.MiningBoosts = user.ConstructionData.ResourceMiningBoosts;
                return output;
            });

            // The ratings of the events hold the one player the stand-in keeps.
            GameCommand<Void, GetUserGlobalMissionRatingCmd.Output>("Rating.GetUserGlobalMissionRating", input =>
            {
                var completion = EventCompletion(QuestCategoryId.GlobalMission, c => c.GlobalMission != null);
                return new GetUserGlobalMissionRatingCmd.Output { Position = 0, Points = completion.GlobalMission.BonusUserCurrent };
            });
            GameCommand<GetGlobalMissionRatingCmd.Input, RatingOutput>("Rating.GetGlobalMissionRating", input =>
            {
                var completion = EventCompletion(QuestCategoryId.GlobalMission, c => c.GlobalMission != null);
                return EventRating(input.GlobalMissionPrototypeId.GetValueOrDefault() * 100 + input.League,
                    input.League == completion.GlobalMission.UserLeague, completion.GlobalMission.BonusUserCurrent);
            });
            GameCommand<Void, GetUserPvPRatingCmd.Output>("Rating.GetUserPvPRating", input =>
            {
                var completion = EventCompletion(QuestCategoryId.PvP, c => c.PvP != null);
                return new GetUserPvPRatingCmd.Output { Pos = 0, Points = completion.PvP.PointsGathered };
            });
            GameCommand<GetPvPRatingCmd.Input, RatingOutput>("Rating.GetPvPRating", input =>
            {
                var completion = EventCompletion(QuestCategoryId.PvP, c => c.PvP != null);
                return EventRating(input.PvPPrototypeId.GetValueOrDefault() * 100 + input.League,
                    input.League == completion.PvP.UserLeague, completion.PvP.PointsGathered);
            });
            GameCommand<TournamentsRatingsCmd.Input, RatingOutput>("Rating.GetUsersTournamentRating", input =>
            {
                var tournament = TournamentCompletion(input.PrototypeId);
                return EventRating(input.PrototypeId * 100 + input.League, input.League == tournament.UserLeague, TournamentPoints(tournament));
            });
            GameCommand<TournamentsRatingsCmd.Input, RatingOutput>("Rating.GetUserGroupsTournamentRating", input =>
            {
                var tournament = TournamentCompletion(input.PrototypeId);
                return EventRating(input.PrototypeId * 100 + 20 + input.League,
                    input.League == tournament.UserLeague && input.GroupId == tournament.UserGroup, TournamentPoints(tournament));
            });
            // The alliances' places: the stand-in's alliances with the points the data file gives them
            // under the league's rating type (its prototype id times 100, plus 10 and the league).
            GameCommand<TournamentsRatingsCmd.Input, RatingOutput>("Rating.GetAlliancesTournamentRating", input =>
            {
                TournamentCompletion(input.PrototypeId);
                var type = (RatingType)(input.PrototypeId * 100 + 10 + input.League);
                var rating = EventRating((int)type, false, 0);
                rating.Tops[type].Items = Ranked(type).Take(input.Count).ToList();
                rating.AllianceNotes = _alliances.Where(a => rating.Tops[type].Items.Any(i => i.EntityId == a.Id)).Select(a => a.Note).ToList();
                return rating;
            });
            // The members of the alliance asked for under the type the client reads (the prototype id
            // times 100, plus 40): the user with the points it gathered for its alliance, the others
            // with the points the data file gives them under that type.
            GameCommand<TournamentsRatingsCmd.Input, RatingOutput>("Rating.GetAlliancesUsersTournamentRating", input =>
            {
                var tournament = TournamentCompletion(input.PrototypeId);
                var type = (RatingType)(input.PrototypeId * 100 + 40);
                var rating = EventRating((int)type, false, 0);
                var members = FindAlliance(input.AllianceId).Data.MembershipData.Members;
                rating.Tops[type].Items = members.Select(m => new RatingItem
                {
                    EntityId = m.UserId,
                    Points = m.UserId == _user.Id ? (long)tournament.AllianceUserPoints : Points(type, m.UserId)
                }).OrderByDescending(i => i.Points).Take(input.Count).ToList();
                rating.UserNotes = AllUserNotes().Where(n => members.Any(m => m.UserId == n.Id)).ToList();
                return rating;
            });
            GameCommand<int, GetTournamentRatingBonusesCmd.Output>("Rating.GetTournamentRatingBonuses", prototypeId =>
            {
                var quest = (_signedInQuests ?? new List<Quest>()).FirstOrDefault(q => q.PrototypeId == prototypeId && q.StatisticsWeights != null);
                if (quest == null)
                    throw new ServerFault(ErrorCode.Rating_NotAvailable, "No tournament " + prototypeId);
                return new GetTournamentRatingBonusesCmd.Output
                {
                    UserRatingToBonuses = quest.TournamentUserRatingToBonuses,
                    AllianceRatingToBonuses = quest.TournamentAllianceRatingBonuses,
                    GroupRatingBonuses = quest.TournamentGroupRatingBonuses,
                    SuperleagueBonuses = quest.TournamentSuperleagueBonuses
                };
            });
            GameCommand<RatingType, GetRatingPrizesCmd.Output>("Rating.GetPrizes", type =>
                new GetRatingPrizesCmd.Output { RatingType = type, Prizes = EventRatingPrizes(type) });
            GameCommand<RatingType[], List<GetRatingsPrizesCmd.Output>>("Rating.GetPrizes2", types =>
                types.Select(type => new GetRatingsPrizesCmd.Output { RatingType = type, Prizes = EventRatingPrizes(type) }).ToList());
        }

        /// <summary>
        /// Announcements the client read stay read; a daily quest whose time ran out is completed,
        /// and the client that sent the request gets the whole user.
        /// </summary>
        partial void TakeQuestsRequest(RequestDto request)
        {
            var user = _user.GameData;
            if (request.GlobalMessagesMarkAsReadIds != null && user.GlobalMessagesData != null)
                user.GlobalMessagesData.UnreadMessageIds.RemoveAll(id => request.GlobalMessagesMarkAsReadIds.Contains(id));
            var ended = user.QuestData.OpenedStates.Where(s => s.StateId == QuestStateId.InProgress && s.TimeDeadline <= DateTime.UtcNow
                && s.Completions != null && s.Completions.Any(c => c.Daily != null)).ToList();
            foreach (var state in ended)
                CompleteUserQuest(state);
            if (ended.Count > 0)
                _revision++;
        }

        /// <summary>
        /// The data holds each event's times from a base of its own; a new user's events open now
        /// and keep their length.
        /// </summary>
        private static void StartQuestEvents(UserQuestData quests, DateTime now)
        {
            foreach (var state in quests.OpenedStates.Where(s => s.TimeDeadline != null))
            {
                state.TimeDeadline = now + (state.TimeDeadline.Value - state.TimeOpened);
                state.TimeStarted = state.TimeStarted == null ? (DateTime?)null : now;
                state.TimeOpened = now;
                foreach (var tournament in (state.Completions ?? new List<QuestCompletion>()).Where(c => c.Tournament != null))
                {
                    tournament.Tournament.TournamentStartDate = now;
                    tournament.Tournament.TournamentEndDate = state.TimeDeadline.Value;
                }
            }
        }

        /// <summary>
        /// The quest a state names, from those the last sign-in handed the client; null when none.
        /// </summary>
        private Quest QuestOf(int questId)
        {
            return _signedInQuests == null ? null : _signedInQuests.FirstOrDefault(q => q.Id == questId);
        }

        private bool IsQuestOf(QuestState state, QuestCategoryId category)
        {
            var quest = QuestOf(state.QuestId);
            return quest != null && quest.CategoryId == category;
        }

        private static QuestState UserQuestState(UserGameData user, int questId)
        {
            var state = user.QuestData.OpenedStates.FirstOrDefault(s => s.QuestId == questId);
            if (state == null)
                throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "The user holds no quest " + questId);
            return state;
        }

        /// <summary>
        /// A completed quest gives its reward (the chosen bonuses, else the state's, else the
        /// quest's) as the client's QuestWrapper.AddReward does; any closed quest is dropped.
        /// </summary>
        private void CloseUserQuest(UserGameData user, int questId, List<int> selectedBonusIds)
        {
            var state = UserQuestState(user, questId);
            var quest = QuestOf(questId);
            if (state.StateId == QuestStateId.Completed && (state.Completions ?? new List<QuestCompletion>())
                    .All(c => c.StateId == QuestCompletionStateId.Completed || c.Daily != null))
            {
                var bonuses = state.Bonuses ?? (quest == null ? null : quest.Bonuses);
                if (selectedBonusIds != null && quest != null && quest.SelectableBonuses != null)
                {
                    var chosen = quest.SelectableBonuses.SelectMany(s => s.Bonuses).Where(b => selectedBonusIds.Contains(b.BonusesId)).ToList();
                    if (chosen.Count == quest.SelectableBonuses.Count)
                        bonuses = chosen.Aggregate(new QuestBonuses(), (sum, b) => sum.Merge(b));
                }
                GiveQuestPrize(user, bonuses);
            }
            user.QuestData.OpenedStates.Remove(state);
        }

        private void GiveQuestPrize(UserGameData user, QuestBonuses bonuses)
        {
            if (bonuses == null)
                return;
            if (bonuses.Troops != null)
                user.TroopsData.Troops.AddTroops(bonuses.Troops);
            GiveQuestPrize(user, bonuses.Resources, bonuses.Experience, bonuses.SkillPoints, bonuses.BlackMarketItems);
        }

        /// <summary>
        /// Resources, experience (with the levels and their crystals and skill points it reaches, as
        /// the client's ExperienceWrapper counts them), skill points and black-market items.
        /// </summary>
        private void GiveQuestPrize(UserGameData user, Resources resources, long experience, int skillPoints, Dictionary<int, int> items)
        {
            if (resources != null)
                user.Account.Resources.Add(resources);
            if (skillPoints != 0 && user.SkillData != null)
                user.SkillData.SkillPoints += skillPoints;
            foreach (var item in items ?? new Dictionary<int, int>())
                for (int i = 0; i < item.Value; i++)
                    user.BlackMarketData.BlackMarketItems.Add(new UserBlackMarketItem(item.Key, true));
            if (experience <= 0)
                return;
            var levels = _data.Static.UserLevelData;
            user.Account.Experience += experience;
            while (user.Account.Level < levels.PointsForLevel.Length && levels.PointsForLevel[user.Account.Level] <= user.Account.Experience)
            {
                user.Account.Level++;
                var skills = _data.Static.SkillData;
                if (user.SkillData != null && skills != null && skills.SkillPointsPerLevel != null)
                    user.SkillData.SkillPoints += skills.SkillPointsPerLevel.First(p => p.Key >= user.Account.Level).Value;
                if (levels.CrystalsForLevel != null && levels.CrystalsForLevel.Count > 0)
                    user.Account.Resources.GoldMoney += Assets.Model.Gameplay.Users.ExperienceWrapper.GetSomeByUserLevel(user.Account.Level, levels.CrystalsForLevel);
            }
        }

        /// <summary>
        /// Each completion in progress that the user's state meets is completed; the quest is
        /// completed when all are. Buildings count at the level asked (a construction's level is
        /// its finished one); a client code counts when it is the one sent.
        /// </summary>
        private static bool TryCompleteUserQuest(UserGameData user, QuestState state, TryCompleteQuestCmd.Input input)
        {
            if (state.Completions == null || state.Completions.Count == 0)
                return false;
            DateTime now = DateTime.UtcNow;
            foreach (var completion in state.Completions.Where(c => c.StateId == QuestCompletionStateId.InProgress))
            {
                bool done = false;
                if (completion.ByBuilding != null)
                    done = user.Sector.SectorScene.SceneObjects.Count(o => o.TypeId == completion.ByBuilding.SotId && o.ConstructionInfo != null
                        && o.ConstructionInfo.Level >= completion.ByBuilding.Level) >= Math.Max(1, completion.ByBuilding.CountRequired);
                else if (completion.ByClient != null)
                    done = completion.ByClient.Code == input.Code && completion.ByClient.Param == input.Param;
                else if (completion.Daily != null)
                    done = state.TimeDeadline != null && state.TimeDeadline <= now;
                if (done)
                    completion.StateId = QuestCompletionStateId.Completed;
            }
            if (state.Completions.Any(c => c.StateId != QuestCompletionStateId.Completed))
                return false;
            state.StateId = QuestStateId.Completed;
            return true;
        }

        private static void CompleteUserQuest(QuestState state)
        {
            foreach (var completion in state.Completions ?? new List<QuestCompletion>())
                completion.StateId = QuestCompletionStateId.Completed;
            state.StateId = QuestStateId.Completed;
        }

        private QuestCompletion EventCompletion(QuestCategoryId category, Func<QuestCompletion, bool> kind)
        {
            var completion = _user.GameData.QuestData.OpenedStates
                .Where(s => s.Completions != null && IsQuestOf(s, category))
                .SelectMany(s => s.Completions).FirstOrDefault(kind);
            if (completion == null)
                throw new ServerFault(category == QuestCategoryId.PvP ? ErrorCode.Rating_UserDoesntHavePvP : ErrorCode.Rating_GlobalMissionIsNotStarted, "No " + category + " running");
            return completion;
        }

        private QuestCompletionTournament TournamentCompletion(int prototypeId)
        {
            var completion = _user.GameData.QuestData.OpenedStates.Where(s => s.PrototypeId == prototypeId && s.Completions != null)
                .SelectMany(s => s.Completions).FirstOrDefault(c => c.Tournament != null);
            if (completion == null)
                throw new ServerFault(ErrorCode.Rating_NotAvailable, "No tournament " + prototypeId);
            return completion.Tournament;
        }

        private static long TournamentPoints(QuestCompletionTournament tournament)
        {
            return (long)Math.Floor((tournament.GatheredUserPoints ?? new List<TournamentStatisticsItem>()).Sum(p => p.Value));
        }

        /// <summary>
        /// One top under the rating type the client asked for: the player in the league it plays
        /// in, nobody in the others.
        /// </summary>
        private RatingOutput EventRating(int ratingType, bool userInIt, long points)
        {
            var items = new List<RatingItem>();
            if (userInIt)
                items.Add(new RatingItem { EntityId = _user.Id, Points = points });
            return new RatingOutput
            {
                Tops = new Dictionary<RatingType, RatingTop> { { (RatingType)ratingType, new RatingTop { Items = items, ItemPositions = new List<int>() } } },
                UserNotes = new List<Assets.Model.Gameplay.Users.Notes.UserNote>()
            };
        }

        /// <summary>
        /// An event's rating types are its prototype id times 100 plus the league; every league
        /// has the prizes the data gives the event.
        /// </summary>
        private List<UserPrize> EventRatingPrizes(RatingType type)
        {
            List<UserPrize> prizes = null;
            if (_data.EventPrizes != null)
                _data.EventPrizes.TryGetValue((int)type / 100, out prizes);
            return prizes ?? new List<UserPrize>();
        }
    }
}
