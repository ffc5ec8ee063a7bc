/*
 * Static helpers that turn tournament quest data into the numbers, states, texts and list items
 * the tournament screens show. GetTournamentInfoDisplayState sorts the user into one display state
 * from their alliance membership, trial status and join time. That state then decides whether
 * GetTournamentMultiplier applies a coefficient, whether alliance bonuses are offered, and which
 * warning or explanation text is localized. The multiplier comes from
 * GetMultiplierAndCollectedPoints, which picks a points-to-coefficient scale and a matching points
 * total, and GetPointsToBonusCoeff, which walks that scale. Many methods read the first completion
 * of a quest state, so callers must supply states whose Completions list is not empty. The rating
 * checks also open message boxes through AppViewModel.Dialogs as a side effect.
 */
namespace Assets.ViewModel.Base.Common.Misc
{
    using Model.Base.Gameplay;
    using Assets.Model.Gameplay;
    using Model.Base.Gameplay.Quests;
    using Assets.Model.Gameplay.Quests;
    using Model.Base.Gameplay.Quests.Completions;
    using Assets.Model.Gameplay.Quests.Completions;
    using Model.Base.Gameplay.Quests.Data;
    using Assets.Model.Gameplay.Quests.Data;
    using Model.Base.Gameplay.Ratings;
    using Assets.Model.Gameplay.Ratings;
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Model.Common.Misc;

    /// <summary>
    /// Holds no fields. Every result is computed from the user context, quest and quest state
    /// passed in, plus the Localizer singleton and AppViewModel.Dialogs.
    /// </summary>
    public static class TournamentHelper
    {
        /// <summary>
        /// The integer value of each member is what GetTournamentIconColorIndex returns (Blue 0,
        /// Green 1, Red 2, Violet 3, Turquoise 4), so reordering the members changes the indices
        /// the view receives.
        /// </summary>
        private enum TournamentIconColor
        {
            Blue,
            Green,
            Red,
            Violet,
            Turquoise
        }

        /// <summary>
        /// Sums and floors the gathered per-statistic points first. The long total is then cast to
        /// int before it is passed on as the general points.
        /// </summary>
        public static int GetUserPoints(Quest quest, QuestCompletionTournament completion)
        {
            return GetUserPoints(quest, completion, (int)GetTotalCollectedUserPoints(completion.GatheredUserPoints));
        }

        public static int GetUserPoints(Quest quest, QuestCompletionTournament completion, int generalCollectedPoints)
        {
            // A quest with alliance point bonuses always shows the completion's alliance user
            // points, and the general total is ignored. The cast to int drops any fractional part,
            // so 12.7 alliance points become 12.
            return (quest.TournamentAlliancePointsBonuses != null) ? (int)completion.AllianceUserPoints : generalCollectedPoints;
        }

        /// <summary>
        /// A null sequence gives 0, and so does an empty one, because the loop never runs.
        /// </summary>
        public static long GetTotalCollectedUserPoints(IEnumerable<TournamentStatisticsItem> points)
        {
            if (points == null) return 0;

            // Values are added as doubles and floored only once after the loop, so 0.5 + 0.5 gives
            // 1 rather than 0. A negative total floors downward, so -0.5 gives -1.
            double totalPoints = 0;

            foreach (var item in points)
            {
                totalPoints += item.Value;
            }

            totalPoints = System.Math.Floor(totalPoints);
            return (long)totalPoints;
        }

        public static int GetTournamentType(Quest quest)
        {
            // Only the first statistics weight decides the type. Its enum value is shifted down by
            // one, so a first weight with value 3 gives 2, and a quest with no weights gives -1.
            if (quest.StatisticsWeights == null || quest.StatisticsWeights.Count == 0) return -1;

            return (int)quest.StatisticsWeights[0].StatsType - 1;
        }

        public static List<BonusScale> GetTournamentAlliancePointsBonuses(UserReadContext user, Quest quest, QuestState questState)
        {
            // GetTournamentInfoDisplayState indexes Completions[0], so this guard only covers a
            // null list, not an empty one.
            if (quest == null || questState == null || questState.Completions == null) return null;

            var state = GetTournamentInfoDisplayState(user, quest, questState);

            return GetTournamentAlliancePointsBonuses(quest, state);
        }

        public static List<BonusScale> GetTournamentAlliancePointsBonuses(Quest quest, TournamentMultiplierDisplayState state)
        {
            // Bonuses are offered only to active alliance members, with reward or with multiplier.
            // For any other state the result is null, and even in those two states it is the
            // quest's own list, which may itself be null.
            return state != TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward && state != TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier ? null : quest.TournamentAlliancePointsBonuses;
        }

        public static QuestStateId GetTournamentStateId(UserReadContext user, QuestState state)
        {
            // A tournament still in progress is shown as New for the first day after it opened, as
            // long as the user's floored points are still 0. For example, a tournament opened 23
            // hours ago with 0.7 gathered points floors to 0 and stays New. The check is
            // inclusive, so exactly 24 hours still counts. Completions[0].Tournament is read only
            // when the first two conditions hold.
            var endDate = state.TimeOpened.AddDays(1);
            if (state.StateId == QuestStateId.InProgress && endDate >= user.Normalization.Time && GetTotalCollectedUserPoints(state.Completions[0].Tournament.GatheredUserPoints) == 0)
            {
                return QuestStateId.New;
            }
            return state.StateId;
        }

        /// <summary>
        /// Picks the closing text of a finished tournament. A null quest gives an empty string, and
        /// a reward gives the quest's outro text.
        /// </summary>
        public static string GetAutroTournamentText(bool rewardExistance, Quest quest, double allianceUserPoints, bool allianceBonusesExistence)
        {
            if (quest == null) return string.Empty;
            if (rewardExistance) return (string)quest.OutroText;
            // minPoints matters only when alliance bonuses exist, because without them the next
            // line's first test already selects the generic text.
            var minPoints = !allianceBonusesExistence ? 0 : quest.UserRequiredPoints;
            // With alliance bonuses and own alliance points at or below UserRequiredPoints, the
            // too-low-own-points text is shown. For example, 100 points against 100 required
            // counts as too low. Every other failed case gets the generic unsuccessful text.
            return !allianceBonusesExistence || !(allianceUserPoints <= minPoints) ? Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-unsuccessfullyCompleted-description") : Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-alliance-unsuccessfullyCompleted-tooLowOwnPoints");
        }

        public static string GetRewardMultiplierText(bool rewardExistance, bool multiplierExistance)
        {
            // Text appears only when both a reward and a multiplier exist. Otherwise the result is
            // empty.
            return rewardExistance && multiplierExistance != false ? Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-rewardMultiplier-completedState-description") : string.Empty;
        }

        /// <summary>
        /// Every state other than Completed, including New, maps to InProgress. A completed
        /// tournament is Completed with a reward and Failed without one.
        /// </summary>
        public static PvpQuestState GetTournamentState(QuestStateId questStateId, bool rewardExistance)
        {
            if (QuestStateId.Completed != questStateId)
            {
                return PvpQuestState.InProgress;
            }
            return !rewardExistance ? PvpQuestState.Failed : PvpQuestState.Completed;
        }

        /// <summary>
        /// Trial users and users who joined after the middle get a warning that their points are
        /// outside the alliance counter. Every other state, including NotInAlliance,
        /// PersonalBonuses and None through default, gets an empty string.
        /// </summary>
        public static string GetAdditionalUserWarningText(TournamentMultiplierDisplayState state)
        {
            switch (state)
            {
                case TournamentMultiplierDisplayState.TrialPeriod:
                    return Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-userOnTrial-warrning-userCollectedPointsOutOfAllianceCounter");
                case TournamentMultiplierDisplayState.NoReward:
                case TournamentMultiplierDisplayState.NoMultiplier:
                case TournamentMultiplierDisplayState.NoRewardAndMultiplier:
                    return Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-trialEndedAfterMiddle-warrning-userCollectedPointsOutOfAllianceCounter");
                case TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier:
                case TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The trial, not-in-alliance and joined-after-middle states each map to a fixed
        /// unavailability text. The remaining states fall to default, which explains the
        /// coefficient.
        /// </summary>
        public static string GetMultiplierProgressExplanationText(double currentScaleCoeff, bool multiplierExistence, Quest quest, QuestState questState, TournamentMultiplierDisplayState state)
        {
            Scale<long, double> alliancePointsToBonusCoeffScale;
            switch (state)
            {
                case TournamentMultiplierDisplayState.TrialPeriod:
                    // A trial user on a quest that has both a multiplier and alliance bonuses is
                    // told that both reward and multiplier are unavailable. Otherwise the choice
                    // depends only on multiplierExistence.
                    if (multiplierExistence && quest.TournamentAlliancePointsBonuses != null)
                    {
                        return Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsCoefficient-unavailable-userHasTraineeRank-unavailableRewardAndMultiplier");
                    }
                    return Assets.Model.Common.Localization.Localizer.Instance.Localize(!multiplierExistence ? "forms-tournament-pointsCoefficient-unavailable-userHasTraineeRank-noMultiplier" : "forms-tournament-pointsCoefficient-unavailable-userHasTraineeRank");
                case TournamentMultiplierDisplayState.NotInAlliance:
                    return Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsCoefficient-unavailable-userNotInAlliance");
                case TournamentMultiplierDisplayState.NoReward:
                    return Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-joinedAllianceAfterTournamentsMiddle-rewardUnavailable");
                case TournamentMultiplierDisplayState.NoMultiplier:
                    return Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-joinedAllianceAfterTournamentsMiddle-multiplierUnavailable");
                case TournamentMultiplierDisplayState.NoRewardAndMultiplier:
                    return Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-joinedAllianceAfterTournamentsMiddle-multiplierAndRewardUnavailable");
                // Default covers the active-member states, PersonalBonuses and None. A coefficient
                // above 1 means a checkpoint was reached, so 1.2 shows the reached text while
                // exactly 1 still shows the explanation. The explanation is the alliance one when
                // an alliance scale fits the alliance's member count, and the personal one
                // otherwise.
                default:
                    alliancePointsToBonusCoeffScale = GetAlliancePointsToBonusCoeffScale(quest, questState);
                    if (alliancePointsToBonusCoeffScale != null)
                    {
                        return !(currentScaleCoeff <= 1) ? Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation-coeffWasReached") : Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsAllianceCoefficient-explanation");
                    }
                    return !(currentScaleCoeff <= 1) ? Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation-coeffWasReached") : Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation");
            }
        }

        /// <summary>
        /// Precondition: state.Completions must hold at least one entry, because the first
        /// completion is read unconditionally before any check.
        /// </summary>
        public static TournamentMultiplierDisplayState GetTournamentInfoDisplayState(UserReadContext user, Quest quest, QuestState state)
        {
            var hasAllianceBonuses = quest.TournamentAlliancePointsBonuses != null;
            // This is true only when a scale matches the member count stored on the first
            // completion, not merely when the quest defines alliance scales.
            var hasAllianceCoeffScale = GetAlliancePointsToBonusCoeffScale(quest, state) != null;
            var hasPersonalCoeff = GetTournamentPointsToBonusCoeff(quest) != null;
            var completion = state.Completions[0].Tournament;

            // The quest is alliance-related if it has alliance bonuses, a matching alliance scale,
            // or the TournamentForAlliances flag. The checks then run in a fixed order: no
            // alliance first, then trial, then join time. So a trial user is never reported as
            // before or after the middle.
            if (hasAllianceBonuses || hasAllianceCoeffScale || quest.TournamentForAlliances)
            {
                if (!user.Alliance.HasAlliance)
                {
                    return TournamentMultiplierDisplayState.NotInAlliance;
                }
                if (user.Alliance.UserIsTrial)
                {
                    return TournamentMultiplierDisplayState.TrialPeriod;
                }
                if (IsUserBeforeTournamentMiddle(user, completion))
                {
                    // Before the middle, a matching alliance scale makes the state WithMultiplier,
                    // and its absence makes it WithReward. Only these two states, plus
                    // PersonalBonuses, produce a multiplier other than 1.
                    return !hasAllianceCoeffScale ? TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward : TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier;
                }
                // After the middle, a scale plus bonuses gives NoRewardAndMultiplier and bonuses
                // alone give NoReward. A scale alone, or only the TournamentForAlliances flag,
                // falls through to NoMultiplier.
                if (hasAllianceCoeffScale)
                {
                    if (hasAllianceBonuses)
                    {
                        return TournamentMultiplierDisplayState.NoRewardAndMultiplier;
                    }
                }
                return !hasAllianceBonuses ? TournamentMultiplierDisplayState.NoMultiplier : TournamentMultiplierDisplayState.NoReward;
            }
            // Personal coefficients are considered only when nothing alliance-related applies.
            if (hasPersonalCoeff)
            {
                return TournamentMultiplierDisplayState.PersonalBonuses;
            }
            return TournamentMultiplierDisplayState.None;
        }

        /// <summary>
        /// Several statistic types share a key. PvP and ResourcesRobbed both use the destroyTroops
        /// key, and PvE and both DynamicMine types use the pve key. ExperienceGained and any
        /// unlisted type keep the empty key.
        /// </summary>
        public static string GetRequirmentButtonText(TournamentStatsType requirmentType)
        {
            string item = string.Empty;
            switch (requirmentType)
            {
                case TournamentStatsType.PvP:
                    item = "form-globalEvent-requirment-buttonName-destroyTroops";
                    break;
                case TournamentStatsType.PvE:
                    item = "form-globalEvent-requirment-buttonName-pve";
                    break;
                case TournamentStatsType.TroopsTrained:
                    item = "form-globalEvent-requirment-buttonName-troopsTrained";
                    break;
                case TournamentStatsType.ResourcesRobbed:
                    item = "form-globalEvent-requirment-buttonName-destroyTroops";
                    break;
                case TournamentStatsType.TowerTroopsKilled:
                    item = "form-globalEvent-requirment-buttonName-towerTroopsKilled";
                    break;
                case TournamentStatsType.TechnologiesFinished:
                    item = "form-globalEvent-requirment-buttonName-technologiesFinished";
                    break;
                case TournamentStatsType.BuildingsFinished:
                    item = "form-globalEvent-requirment-buttonName-buildingsFinished";
                    break;
                case TournamentStatsType.DynamicMinePvP:
                    item = "form-globalEvent-requirment-buttonName-pve";
                    break;
                case TournamentStatsType.DynamicMineResourcesCollected:
                    item = "form-globalEvent-requirment-buttonName-pve";
                    break;
                case TournamentStatsType.DragonMonsterKilled:
                    item = "form-globalEvent-requirment-buttonName-dragonMonsterKilled";
                    break;
                case TournamentStatsType.DragonAbilityFinished:
                    item = "form-globalEvent-requirment-buttonName-dragonAbilityFinished";
                    break;
            }
            // An empty key skips the Localizer entirely and returns an empty string.
            return item != string.Empty ? Assets.Model.Common.Localization.Localizer.Instance.Localize(item) : string.Empty;
        }

        /// <summary>
        /// Unlike the button text, each listed type has its own key here, ExperienceGained
        /// included. Unlisted types give an empty string without localizing.
        /// </summary>
        public static string GetRequirmentName(TournamentStatsType requirmentType)
        {
            string requirmentName = string.Empty;
            switch (requirmentType)
            {
                case TournamentStatsType.PvP:
                    requirmentName = "form-globalEvent-requirment-name-destroyTroops";
                    break;
                case TournamentStatsType.PvE:
                    requirmentName = "form-globalEvent-requirment-name-pve";
                    break;
                case TournamentStatsType.TroopsTrained:
                    requirmentName = "form-globalEvent-requirment-name-troopsTrained";
                    break;
                case TournamentStatsType.ResourcesRobbed:
                    requirmentName = "form-globalEvent-requirment-name-resourcesRobbed";
                    break;
                case TournamentStatsType.TowerTroopsKilled:
                    requirmentName = "form-globalEvent-requirment-name-towerTroopsKilled";
                    break;
                case TournamentStatsType.TechnologiesFinished:
                    requirmentName = "form-globalEvent-requirment-name-technologiesFinished";
                    break;
                case TournamentStatsType.BuildingsFinished:
                    requirmentName = "form-globalEvent-requirment-name-buildingsFinished";
                    break;
                case TournamentStatsType.ExperienceGained:
                    requirmentName = "form-globalEvent-requirment-name-getExperience";
                    break;
                case TournamentStatsType.DynamicMineResourcesCollected:
                    requirmentName = "form-globalEvent-requirment-name-dynamicMineResourcesCollected";
                    break;
                case TournamentStatsType.DynamicMinePvP:
                    requirmentName = "form-globalEvent-requirment-name-dynamicMinePvP";
                    break;
                case TournamentStatsType.DragonMonsterKilled:
                    requirmentName = "form-globalEvent-requirment-name-dragonMonsterKilled";
                    break;
                case TournamentStatsType.DragonAbilityFinished:
                    requirmentName = "form-globalEvent-requirment-name-dragonAbilityFinished";
                    break;
            }
            return requirmentName != string.Empty ? Assets.Model.Common.Localization.Localizer.Instance.Localize(requirmentName) : string.Empty;
        }

        /// <summary>
        /// Builds one item per statistics weight, in the quest's weight order. The result is null
        /// when there are no completions, no completion carrying tournament data, no gathered
        /// points, or no weights.
        /// </summary>
        public static IEnumerable<Assets.ViewModel.Base.Forms.Tournaments.TournamentRequirmentItemContext.Params> GetRequimentsParams(UserReadContext user, QuestState state)
        {
            if (state.Completions == null) return null;

            // The tournament completion is searched for here rather than taken at index 0, unlike
            // most other methods in this class.
            var tournament = state.Completions.Find(c => c.Tournament != null);
            if (tournament == null || tournament.Tournament.GatheredUserPoints == null) return null;

            var quest = user.Quests[state.QuestId];

            if (quest.StatisticsWeights == null) return null;

            var list = new List<Assets.ViewModel.Base.Forms.Tournaments.TournamentRequirmentItemContext.Params>();
            for (var i = 0; i < quest.StatisticsWeights.Count; i++)
            {
                var weight = quest.StatisticsWeights[i];
                // Each weight is matched to the gathered entry of the same type. A missing entry
                // counts as 0, and a present one is floored, so 7.9 becomes 7.
                var collectedPointsStat = tournament.Tournament.GatheredUserPoints.Find(t => t.StatsType == weight.StatsType);
                var points = collectedPointsStat == null ? 0 : System.Math.Floor(collectedPointsStat.Value);
                // With alliance bonuses only the last item shows points. Without them every item
                // shows points when there are at least two weights. For example, three weights
                // with bonuses show only index 2, one weight with bonuses shows it, and one weight
                // without bonuses shows nothing.
                var pointsVisble = i == quest.StatisticsWeights.Count - 1 && quest.TournamentAlliancePointsBonuses != null ||
                    quest.StatisticsWeights.Count > 1 && quest.TournamentAlliancePointsBonuses == null;

                var item = new Assets.ViewModel.Base.Forms.Tournaments.TournamentRequirmentItemContext.Params
                {
                    StatisticsType = weight.StatsType,
                    CollectedPoints = GetUserPoints(quest, tournament.Tournament, (int)points),
                    PointsVisibility = pointsVisble
                };
                list.Add(item);
            }

            return list;
        }

        public static double GetTournamentMultiplier(UserReadContext user, Quest quest, QuestState questState)
        {
            // Missing inputs give the neutral multiplier 1. Otherwise the display state is
            // computed and gates the coefficient in the overload below.
            if (quest == null || questState == null || questState.Completions == null) return 1;

            var state = GetTournamentInfoDisplayState(user, quest, questState);
            return GetTournamentMultiplier(quest, questState.Completions[0].Tournament, questState, state);
        }

        public static double GetMaxTournamentMultiplier(Quest quest, QuestState state)
        {
            if (state == null || quest == null) return 1;

            // The alliance scale is preferred here, while GetMultiplierAndCollectedPoints prefers
            // the personal scale. The maximum is the value of the last entry in the scale's items.
            var scale = GetAlliancePointsToBonusCoeffScale(quest, state);
            if (scale != null)
            {
                var lastElem = System.Linq.Enumerable.Last(scale.Items);
                return lastElem.Value;
            }
            // The personal scale is used only when it has items. With neither scale the maximum is
            // 1.
            if (quest.TournamentPointsToBonusCoeff != null && quest.TournamentPointsToBonusCoeff.Items.Count > 0)
            {
                return System.Linq.Enumerable.Last(quest.TournamentPointsToBonusCoeff.Items).Value;
            }
            return 1;
        }

        public static Scale<long, double> GetAlliancePointsToBonusCoeffScale(Quest quest, QuestState state)
        {
            // Returns null unless the quest defines alliance scales and the first completion
            // carries tournament data.
            if (state == null || quest == null || quest.TournamentAlliancePointsToBonusCoeff == null) return null;
            if (state.Completions == null || state.Completions.Count == 0 || state.Completions[0].Tournament == null) return null;
            var membersCount = state.Completions[0].Tournament.AllianceMembersCount;
            // The first scale whose member range contains the alliance's member count wins, so
            // overlapping ranges resolve to the earlier scale. A count of 0 ignores the minimum.
            // With scales for 1 to 10 and 11 to 30, 15 members picks the second, and 0 members
            // picks the first because 10 >= 0.
            var allianceScale = System.Linq.Enumerable.FirstOrDefault(quest.TournamentAlliancePointsToBonusCoeff, (AllianceCoeffScale s) => (s.AllianceMembersCountMin <= membersCount || membersCount == 0) && s.AllianceMembersCountMax >= membersCount);
            // A matching scale with no items is treated as no scale at all.
            if (allianceScale == null || allianceScale.Items == null || allianceScale.Items.Count == 0) return null;
            return allianceScale;
        }

        public static double GetTournamentMultiplier(Quest quest, QuestCompletionTournament completion, QuestState questState, TournamentMultiplierDisplayState state)
        {
            // States outside active alliance membership and personal bonuses always give 1,
            // whatever points were collected.
            if (state != TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier && state != TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward && state != TournamentMultiplierDisplayState.PersonalBonuses)
            {
                return 1;
            }
            Scale<long, double> multilier;
            long collectedPoints;
            GetMultiplierAndCollectedPoints(quest, completion, questState, out multilier, out collectedPoints);
            return GetPointsToBonusCoeff(multilier, collectedPoints);
        }

        /// <summary>
        /// Unlike GetTournamentMultiplier, this overload does not check the display state, so it
        /// returns the raw scale coefficient. It gives 1 rather than null when the quest has no
        /// scale. Precondition: Completions must not be empty.
        /// </summary>
        public static double? GetPointsToBonusCoeff(UserReadContext user, QuestState questState)
        {
            var quest = user.Quests[questState.QuestId];

            if (quest == null || questState.Completions == null || questState.Completions[0].Tournament == null) return null;
            var completion = questState.Completions[0].Tournament;
            Scale<long, double> multilier;
            long collectedPoints;
            GetMultiplierAndCollectedPoints(quest, completion, questState, out multilier, out collectedPoints);

            return GetPointsToBonusCoeff(multilier, collectedPoints);
        }

        /// <summary>
        /// Every entry whose key is at most the points overwrites the coefficient, so the last
        /// qualifying entry in enumeration order wins. With entries 0→1.0, 100→1.2 and 500→1.5, 320
        /// points give 1.2 and 500 points give 1.5. A null scale or null items give 1.
        /// </summary>
        public static double GetPointsToBonusCoeff(Scale<long, double> pointsToBonusCoeffList, long overalCollectedPoints)
        {
            if (pointsToBonusCoeffList == null || pointsToBonusCoeffList.Items == null)
            {
                return 1;
            }
            double coeff = 1;
            foreach (System.Collections.Generic.KeyValuePair<long, double> pair in pointsToBonusCoeffList.Items)
            {
                if (overalCollectedPoints >= pair.Key)
                {
                    coeff = pair.Value;
                }
            }
            return coeff;
        }

        /// <summary>
        /// Returns false if either coefficient cannot be computed. Both quest states resolve their
        /// quest through user.Quests by their own QuestId.
        /// </summary>
        public static bool CheckTournamentBonusCoeffChanges(UserReadContext user, QuestState questState, QuestState otherQuestState)
        {
            var bonusCoeff = GetPointsToBonusCoeff(user, questState);
            if (!bonusCoeff.HasValue) return false;
            var otherBonusCoeff = GetPointsToBonusCoeff(user, otherQuestState);
            if (!otherBonusCoeff.HasValue) return false;
            // Coefficients are compared at thousandth precision, so 1.2 and 1.2004 both become
            // 1200 and count as unchanged, while 1.2 and 1.25 differ.
            return RoundPoints(bonusCoeff.Value) != RoundPoints(otherBonusCoeff.Value);
        }

        private static int RoundPoints(double val)
        {
            // Math.Round with no mode argument rounds midpoints to the nearest even integer. For
            // example, 1.25 becomes 1250.
            return (int)System.Math.Round(val * 1000);
        }

        public static void GetMultiplierAndCollectedPoints(Quest quest, QuestCompletionTournament completion, QuestState state, out Scale<long, double> multilier, out long collectedPoints)
        {
            // Both outputs are set before the null check, so callers always get null and 0 in the
            // empty case. GetPointsToBonusCoeff turns that into a coefficient of 1.
            multilier = null;
            collectedPoints = 0;
            if (quest == null || completion == null) return;

            var pointsToBonusCoeff = GetTournamentPointsToBonusCoeff(quest);
            var allianceBonusCoeff = GetAlliancePointsToBonusCoeffScale(quest, state);

            // The personal scale takes priority and pairs with the user's overall points. The
            // alliance scale is used only without a personal scale, and pairs with the alliance's
            // overall points.
            if (pointsToBonusCoeff != null)
            {
                multilier = pointsToBonusCoeff;
                collectedPoints = completion.OverallPoints;
            }
            else if (allianceBonusCoeff != null)
            {
                multilier = allianceBonusCoeff;
                collectedPoints = completion.AllianceOverallPoints;
            }
        }

        private static Scale<long, double> GetTournamentPointsToBonusCoeff(Quest quest)
        {
            // A scale with null or empty items counts as absent, so the callers' null checks also
            // cover empty scales.
            if (quest == null || quest.TournamentPointsToBonusCoeff == null || quest.TournamentPointsToBonusCoeff.Items == null || quest.TournamentPointsToBonusCoeff.Items.Count == 0) return null;
            return quest.TournamentPointsToBonusCoeff;
        }

        public static IEnumerable<Assets.ViewModel.Base.Forms.GlobalEvents.GlobalEventTournamentItemContext> GetTournamentsList(UserReadContext user)
        {
            // The tournaments are materialized once, so the count and completed count passed to
            // every item describe the same snapshot.
            var tournamentsToShow = GetTournamentsToShow(user).ToList();
            var completedTournamentsAmount = tournamentsToShow.Count(t => t.StateId == QuestStateId.Completed);
            // Select is lazy, so each enumeration of the result builds new context objects and
            // calls Set again.
            return tournamentsToShow.Select(t =>
            {
                var context = new Assets.ViewModel.Base.Forms.GlobalEvents.GlobalEventTournamentItemContext();
                context.Set(user, new Assets.ViewModel.Base.Forms.Tournaments.GlobalEventSelectorItemContext.Params
                {
                    State = t,
                    UsageType = Assets.ViewModel.Base.Forms.Tournaments.GlobalEventSelectorItemContext.UsageType.ListItem,
                    Amount = tournamentsToShow.Count,
                    CompletedGlobalEventsCount = completedTournamentsAmount,
                    EventType = GlobalEventsHelper.EventType.Tournament
                });
                return context;
            });
        }

        public static string GetTimeDeadlineText(bool isCompleated)
        {
            // The key depends only on the flag: remaining time for a running tournament, and a
            // timed-out label for a completed one.
            string prefix = !isCompleated ? "forms-questsForm-questGroup-tempQuest-leftTimeToDeadline" : "forms-questsForm-questItem-failedTemporaryQuest-buttonText-deadLineTimeOut";
            return Assets.Model.Common.Localization.Localizer.Instance.Localize(prefix);
        }

        public static System.TimeSpan? GetTournamentDeadlineTime(UserReadContext user, QuestState questState)
        {
            if (questState == null) return null;
            if (!questState.TimeDeadline.HasValue) return null;
            // Positive while the deadline lies ahead. The value turns negative once the normalized
            // current time passes it.
            return questState.TimeDeadline - user.Normalization.Time;
        }

        public static string GetTournamentDuration(UserReadContext user, QuestState questState)
        {
            // Completed tournaments and states without a deadline show no duration.
            if (questState == null || questState.StateId == QuestStateId.Completed) return string.Empty;
            var timeDeadline = GetTournamentDeadlineTime(user, questState);

            // An expired deadline, with zero or negative seconds left, also gives an empty string
            // instead of a negative duration.
            return !timeDeadline.HasValue || timeDeadline.Value.TotalSeconds <= 0 ? string.Empty : FormatHelper.GetDateTimeString(timeDeadline.Value, DateFormatModes.ThreeValues, false, false, false, true);
        }

        /// <summary>
        /// Returns null when the list is missing. Otherwise it is a lazy query that drops states
        /// without a deadline and orders the rest by ascending deadline, re-evaluated on each
        /// enumeration.
        /// </summary>
        public static IEnumerable<QuestState> GetOrderedTournaments(UserReadContext user)
        {
            if (user.GlobalEvents.Tournaments == null) return null;
            return from t in user.GlobalEvents.Tournaments
                   where t.TimeDeadline.HasValue
                   orderby t.TimeDeadline
                   select t;
        }

        /// <summary>
        /// Returns an index into TournamentIconColor. TroopsTrained, ResourcesRobbed,
        /// BuildingsFinished and TechnologiesFinished share green, and so does every type not
        /// listed, through default.
        /// </summary>
        public static int GetTournamentIconColorIndex(TournamentStatsType type)
        {
            switch (type)
            {
                case TournamentStatsType.PvP:
                    return (int)TournamentIconColor.Red;
                case TournamentStatsType.TroopsTrained:
                case TournamentStatsType.ResourcesRobbed:
                case TournamentStatsType.BuildingsFinished:
                case TournamentStatsType.TechnologiesFinished:
                    return (int)TournamentIconColor.Green;
                case TournamentStatsType.PvE:
                    return (int)TournamentIconColor.Blue;
                case TournamentStatsType.ExperienceGained:
                    return (int)TournamentIconColor.Turquoise;
                case TournamentStatsType.TowerTroopsKilled:
                    return (int)TournamentIconColor.Violet;
                default:
                    return (int)TournamentIconColor.Green;
            }
        }

        /// <summary>
        /// As an iterator, this yields an empty sequence rather than null when there are no
        /// tournaments, and its filters run only during enumeration. Deadline order from
        /// GetOrderedTournaments is kept.
        /// </summary>
        public static IEnumerable<QuestState> GetTournamentsToShow(UserReadContext user)
        {
            var quests = GetOrderedTournaments(user);
            if (quests == null) yield break;
            foreach (var state in quests)
            {
                if (state.Completions == null) continue;
                var completion = state.Completions.Find(c => c.Tournament != null);
                if (completion == null) continue;
                var quest = user.Quests[state.QuestId];

                // States whose quest is unknown or has no statistics weights are skipped, so every
                // yielded state can be passed to GetRequimentsParams without a missing-weights
                // result.
                if (quest == null || quest.StatisticsWeights == null || quest.StatisticsWeights.Count == 0) continue;

                yield return state;
            }
        }

        private static bool EqualsStatisticItems(List<TournamentStatisticsItem> first, List<TournamentStatisticsItem> second)
        {
            // Null or empty lists never compare equal, even to each other.
            if (first == null || first.Count == 0 || second == null || second.Count == 0) return false;
            if (first.Count != second.Count) return false;

            // Lists are compared only by which StatsType values appear, so order and Values are
            // ignored.
            foreach (var item in first)
            {
                if (!CheckStatsType(second, item.StatsType)) return false;
            }
            return true;
        }
        private static bool CheckStatsType(List<TournamentStatisticsItem> list, TournamentStatsType statsType)
        {
            if (list == null || list.Count == 0) return false;
            foreach (var w in list)
            {
                if (w.StatsType == statsType)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first tournament in the stored list order, not the deadline order, that has
        /// tournament data and a weight of the requested type.
        /// </summary>
        public static QuestState GetTournament(UserReadContext user, TournamentStatsType statisticsType)
        {
            if (user.GlobalEvents.Tournaments == null) return null;

            var tournaments = from state in user.GlobalEvents.Tournaments
                              where state.Completions != null && state.Completions.Find(c => c.Tournament != null) != null &&
                                user.Quests[state.QuestId].StatisticsWeights != null &&
                                user.Quests[state.QuestId].StatisticsWeights.Exists(w => w.StatsType == statisticsType)
                              select state;

            // FirstOrDefault runs the query and gives null when no tournament matches.
            return tournaments == null ? null : tournaments.FirstOrDefault();
        }

        public static bool CheckTournamentExistanceByPrototype(UserReadContext user, int prototypeId)
        {
            // Returns false when either collection is missing, so callers need no null guard of
            // their own.
            if (user.GlobalEvents == null || user.GlobalEvents.Tournaments == null) return false;

            foreach (var state in user.GlobalEvents.Tournaments)
            {
                if (state.PrototypeId == prototypeId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rating positions are zero-based. With a top of 10, position 9 with points passes and
        /// position 10 fails. A missing completion, a position outside the top, or zero floored
        /// points opens the out-of-top message box and returns false.
        /// </summary>
        public static bool CheckUserInRatingTop(QuestCompletionTournament completion, int topUsersAmount)
        {
            if (completion == null || completion.UserRatingPosition >= topUsersAmount || GetTotalCollectedUserPoints(completion.GatheredUserPoints) <= 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"), Assets.ViewModel.Popups.DialogResult.Ok, true, null, null, null, false, Assets.ViewModel.Base.Popups.ButtonColor.Red);
                return false;
            }
            // A negative position with points means the user is not ranked for bonuses. That case
            // opens a different message box and also returns false.
            if (completion.UserRatingPosition >= 0)
            {
                return true;
            }
            AppViewModel.Dialogs.OpenMessageBox(Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"), Assets.ViewModel.Popups.DialogResult.Ok, true, null, null, null, false, Assets.ViewModel.Base.Popups.ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// Applies the same rules as CheckUserInRatingTop, but reads the super league position.
        /// </summary>
        public static bool CheckUserInSuperRatingTop(QuestCompletionTournament completion, int topUsersAmount)
        {
            if (completion == null || completion.SuperLeagueRatingPosition >= topUsersAmount || GetTotalCollectedUserPoints(completion.GatheredUserPoints) <= 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"), Assets.ViewModel.Popups.DialogResult.Ok, true, null, null, null, false, Assets.ViewModel.Base.Popups.ButtonColor.Red);
                return false;
            }
            if (completion.SuperLeagueRatingPosition >= 0)
            {
                return true;
            }
            AppViewModel.Dialogs.OpenMessageBox(Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"), Assets.ViewModel.Popups.DialogResult.Ok, true, null, null, null, false, Assets.ViewModel.Base.Popups.ButtonColor.Red);
            return false;
        }

        public static bool CheckLeagueInRatingTop(QuestCompletionTournament completion, int topLeaguesAmount)
        {
            // Uses the alliance's overall points directly, rather than summing gathered user
            // points, to decide whether the alliance has any points.
            if (completion == null || completion.AllianceRatingPosition >= topLeaguesAmount || completion.AllianceOverallPoints <= 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournamentForm-allianceRatingsTab-leagueOutOfTop"), Assets.ViewModel.Popups.DialogResult.Ok, true, null, null, null, false, Assets.ViewModel.Base.Popups.ButtonColor.Red);
                return false;
            }
            if (completion.AllianceRatingPosition >= 0)
            {
                return true;
            }
            AppViewModel.Dialogs.OpenMessageBox(Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-tournamentForm-allianceRatingsTab-allianceDoNotParticipateInBonusCollection"), Assets.ViewModel.Popups.DialogResult.Ok, true, null, null, null, false, Assets.ViewModel.Base.Popups.ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// First yields every rating entry in the top's own order. A rank of 0 is used when the
        /// entity is no longer an alliance member.
        /// </summary>
        public static IEnumerable<Assets.ViewModel.Base.Forms.AllianceMissionForm.AllianceMissionRatingItemContext> GetAllianceMembersRatingList(UserReadContext user, RatingTop top, bool showCurrUser)
        {
            foreach (var item in top.Items)
            {
                var currMember = user.Alliance.Data.Members.Find(m => m.UserId == item.EntityId);
                int rank = currMember != null ? (int)currMember.RankId : 0;
                var context = new Assets.ViewModel.Base.Forms.AllianceMissionForm.AllianceMissionRatingItemContext();
                context.Set(user, item, rank);
                yield return context;
            }
            // When the flag is set, every alliance member missing from the top is appended with 0
            // points and their real rank. This happens lazily, after all top entries.
            if (showCurrUser)
            {
                foreach (var currMember in user.Alliance.Data.Members)
                {
                    var item = top.Items.Find(m => m.EntityId == currMember.UserId);
                    if (item != null) continue;
                    var context = new Assets.ViewModel.Base.Forms.AllianceMissionForm.AllianceMissionRatingItemContext();
                    context.Set(user, new RatingItem()
                    {
                        EntityId = currMember.UserId,
                        Points = 0
                    }, (int)currMember.RankId);
                    yield return context;
                }
            }
        }

        private static Assets.Model.Base.Gameplay.Common.UserPrize GetTournamentRatingPrize(BonusScale leagueBonuses, int ratingPosition)
        {
            // Returns null for no bonus scale or an empty one. Otherwise the scale's GetNext
            // lookup is asked for the given position.
            if (leagueBonuses == null || leagueBonuses.Items.Count == 0) return null;
            var prizes = leagueBonuses.GetNext(ratingPosition, null);
            if (prizes == null || prizes.Count == 0) return null;
            var prize = prizes[0];
            // Only the first prize found is used, and an empty prize is reported as null so the
            // view can treat it as no prize.
            return !prize.IsEmpty() ? prize : null;
        }

        public static IEnumerable<Assets.ViewModel.Forms.Ratings.RatingItemContext> GetTournamentRatingList(UserReadContext userCtx, RatingTop ratingTop, BonusScale leagueBonuses)
        {
            var items = new List<Assets.ViewModel.Forms.Ratings.RatingItemContext>();
            // Returns an empty list, never null, when no rating is available.
            if (ratingTop == null || ratingTop.Items == null) return items;

            var counter = 0;
            // Entries are ordered by points descending and non-positive ones are dropped.
            // OrderByDescending is stable, so ties keep their original order. For example, points
            // 50, 0 and 80 give 80 at position 1 and 50 at position 2.
            var ratingItems = ratingTop.Items
                .OrderByDescending(r => r.Points)
                .Where(r => r.Points > 0);
            foreach (var item in ratingItems)
            {
                var context = new Assets.ViewModel.Forms.Ratings.RatingItemContext();
                var prize = GetTournamentRatingPrize(leagueBonuses, counter + 1);
                context.Set(userCtx, item, counter + 1, prize);
                items.Add(context);
                counter++;
            }
            return items;
        }

        public static IEnumerable<Assets.ViewModel.Forms.Ratings.RatingItemContext> GetTournamentAllianceRatingList(UserReadContext user, RatingTop ratingTop, BonusScale leagueBonuses, string searchText)
        {
            // Unlike GetTournamentRatingList, this keeps the top's existing order without sorting.
            if (ratingTop == null || ratingTop.Items == null) yield break;

            int counter = 0;
            var ratingItems = ratingTop.Items.Where(r => r.Points > 0);
            foreach (var member in ratingItems)
            {
                // The position counts every entry with positive points, including those then
                // filtered out. So searching "C" among A 90, B 70 and C 40 shows C at position 3
                // with that position's prize.
                counter++;

                var note = Assets.Model.AppModel.AllianceNotes[member.EntityId];
                // Entries without an alliance note are skipped but still use up a position.
                // string.Contains with a string argument matches ordinally, so the search is
                // case-sensitive.
                if (note == null || !string.IsNullOrEmpty(searchText) && !note.Name.Contains(searchText))
                {
                    continue;
                }
                var item = new Assets.ViewModel.Forms.Ratings.RatingItemContext();
                var bonuses = GetTournamentRatingPrize(leagueBonuses, counter);
                item.Set(user, member, note, counter, member.Points, bonuses);
                yield return item;
            }
        }

        /// <summary>
        /// Sorts the given list in place and returns the same instance, so callers holding the list
        /// see the new order.
        /// </summary>
        public static List<Assets.ViewModel.Base.Forms.AllianceMissionForm.AllianceMissionRatingItemContext> SortAllianceRatingMembers(List<Assets.ViewModel.Base.Forms.AllianceMissionForm.AllianceMissionRatingItemContext> items, Assets.ViewModel.Base.Forms.Tournaments.TournamentAllianceMembersRatingContext.SortType sortType)
        {
            if (items == null) return null;

            switch (sortType)
            {
                case Assets.ViewModel.Base.Forms.Tournaments.TournamentAllianceMembersRatingContext.SortType.Rank:
                    // Rank is sorted ascending, name ascending by ordinal comparison, level
                    // descending through the negated comparison, and points descending through the
                    // swapped operands. List.Sort is not stable, so items with equal keys may
                    // change order.
                    items.Sort((context, itemContext) => context.Rank.CompareTo(itemContext.Rank));
                    break;
                case Assets.ViewModel.Base.Forms.Tournaments.TournamentAllianceMembersRatingContext.SortType.Name:
                    items.Sort((Assets.ViewModel.Base.Forms.AllianceMissionForm.AllianceMissionRatingItemContext context, Assets.ViewModel.Base.Forms.AllianceMissionForm.AllianceMissionRatingItemContext itemContext) => string.CompareOrdinal((string)context.Name, (string)itemContext.Name));
                    break;
                case Assets.ViewModel.Base.Forms.Tournaments.TournamentAllianceMembersRatingContext.SortType.Level:
                    items.Sort((context, itemContext) => -context.Level.CompareTo(itemContext.Level));
                    break;
                case Assets.ViewModel.Base.Forms.Tournaments.TournamentAllianceMembersRatingContext.SortType.Points:
                    items.Sort((context, itemContext) => itemContext.TotalPoints.CompareTo(context.TotalPoints));
                    break;
            }
            // Indices are reassigned even when the sort type matches no case, so each item's index
            // always equals its list position.
            for (var i = 0; i < items.Count; i++)
            {
                items[i].SetIndex(i);
            }
            return items;
        }

        public static string GetUserPlaceInRatingString(QuestCompletionTournament completion, bool isSuperRating)
        {
            var totalPoints = GetTotalCollectedUserPoints(completion.GatheredUserPoints);
            // Positions are zero-based, so position 4 is shown as "5". A user with no floored
            // points is shown as place 0 whatever their stored position.
            var place = totalPoints <= 0 ? 0 : (!isSuperRating ? completion.UserRatingPosition : completion.SuperLeagueRatingPosition) + 1;
            return place.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string GetLeaguePlaceInRatingString(QuestCompletionTournament completion)
        {
            // An alliance without overall points is shown as place 0. Otherwise the shown place is
            // the zero-based position plus one.
            var place = completion.AllianceOverallPoints <= 0 ? 0 : completion.AllianceRatingPosition + 1;
            return place.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static int GetLeagueTopUsersAmount(List<BonusScale> leaguesRatingsBonuses, int leagueId)
        {
            // League ids are one-based, so league 2 reads list index 1. Ids below 1 or past the
            // end give 0.
            var listID = leagueId - 1;
            if (leaguesRatingsBonuses == null || leaguesRatingsBonuses.Count <= listID || listID < 0) return 0;
            // The result is the last key of that league's bonus scale, cast to int. The scale must
            // have at least one key or the index is out of range.
            var allKeys = leaguesRatingsBonuses[listID].Items.Keys;
            return (int)allKeys[allKeys.Count - 1];
        }

        public static int GetGroupTopUsersAmount(List<TournamentUserGroup> tournamentGroupRatingBonuses, int groupId)
        {
            var listID = groupId - 1;
            // Uses the same one-based id rule as leagues, but reads the key list of the group's
            // bonus scale. A null or empty group list gives 0.
            if (Assets.Model.Base.Common.Collections.CollectionExtensions.IsNullOrEmpty(tournamentGroupRatingBonuses) || listID < 0 || listID >= tournamentGroupRatingBonuses.Count) return 0;
            var bonuse = tournamentGroupRatingBonuses[listID];
            var allKeys = bonuse.Bonuses.Items.Keys;
            return (int)allKeys[allKeys.Count - 1];
        }

        public static int GetSuperLeagueTopUsersAmount(BonusScale tournamentGroupRatingBonuse)
        {
            if (tournamentGroupRatingBonuse == null) return 0;
            // A non-null scale must have at least one key, because the last key is indexed
            // directly.
            var allKeys = tournamentGroupRatingBonuse.Items.Keys;
            return (int)allKeys[allKeys.Count - 1];
        }

        public static bool IsUserBeforeTournamentMiddle(UserReadContext user, QuestCompletionTournament completion)
        {
            var startTime = completion.TournamentStartDate;
            var endTime = completion.TournamentEndDate;
            // The middle is the start plus half the duration. A tournament running from hour 0 to
            // hour 144 has its middle at hour 72.
            var middleTime = startTime.AddMilliseconds((endTime - startTime).TotalMilliseconds / 2);
            // The comparison is strict: a trial ending at hour 70 counts as before the middle,
            // while hour 72 or 75 does not. A missing trial date is treated as DateTime.MinValue,
            // so it counts as before the middle.
            return middleTime > (user.Alliance.UserTrialFinishExpectedDate == null ? System.DateTime.MinValue : user.Alliance.UserTrialFinishExpectedDate.Value);
        }

        public static IEnumerable<Assets.ViewModel.Base.Forms.Tournaments.TournamentProgressItemContext.Params> GetProgressItemParamsList(System.Collections.Generic.SortedList<long, double> checkpointsValues, long currentPointsValue)
        {
            if (checkpointsValues == null) return null;

            // The constructor copies the caller's entries, so adding the zero checkpoint below
            // leaves the caller's list unchanged. SortedList also keeps the keys ascending for the
            // loop.
            var sortedValues = new System.Collections.Generic.SortedList<long, double>(checkpointsValues);
            // A zero-point checkpoint with coefficient 1 is inserted as the first item unless
            // the source already has a key 0, in which case that checkpoint is kept.
            if (!sortedValues.ContainsKey(0)) sortedValues.Add(0, 1);

            var list = new List<Assets.ViewModel.Base.Forms.Tournaments.TournamentProgressItemContext.Params>();
            var count = sortedValues.Count;
            // An item is Completed once the current points reach its key. With checkpoints 100→1.2
            // and 500→1.5 and 300 points, the result is 0 (Completed, First), 100 (Completed,
            // Middle) and 500 (None, Last).
            for (var i = 0; i < count; i++)
            {
                var state = currentPointsValue < sortedValues.Keys[i] ? Assets.ViewModel.Base.Forms.Tournaments.ProgressItemState.None : Assets.ViewModel.Base.Forms.Tournaments.ProgressItemState.Completed;
                var positionType = Assets.ViewModel.Base.Forms.Tournaments.ProgressItemPositionType.Middle;
                // A single checkpoint, for example from an empty input, is marked First, because
                // the first-index test is checked before the last-index test.
                if (i == 0) positionType = Assets.ViewModel.Base.Forms.Tournaments.ProgressItemPositionType.First;
                else if (i == count - 1) positionType = Assets.ViewModel.Base.Forms.Tournaments.ProgressItemPositionType.Last;
                list.Add(new Assets.ViewModel.Base.Forms.Tournaments.TournamentProgressItemContext.Params
                {
                    RangeValue = sortedValues.Values[i],
                    PointsValue = sortedValues.Keys[i],
                    State = state,
                    PositionType = positionType
                });
            }
            return list;
        }
    }
}
