/*
 * Builds the data and texts that tournament screens show and opens the tournament form.
 * Tournaments are the user's GlobalEvents.Tournaments quest states; GetTournamentsToShow filters
 * them lazily for the sector buttons, and GetTournament finds one by the statistics type in its
 * first completion. Rating rows get their positions from point order and their prizes from a
 * league's BonusScale, while the points coefficient is read from the quest's points-to-coefficient
 * scale against the overall gathered points. Several checks show a message box and return false on
 * failure.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Base.Forms.Tournaments;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Assets.Dependencies.Utility;

namespace Assets.Model.Base.Common.Misc
{
    public static class TournamentHelper
    {
        #region Визуализация турнира

        /// <summary>
        /// Возвращает текст названия требования турнира
        /// </summary>
        public static string GetRequirmentName(TournamentStatsType requirmentType)
        {
            // An empty id marks a type with no requirement name, which the return below turns into
            // an empty string without calling the localizer.
            var localizationId = string.Empty;

            switch (requirmentType)
            {
                case TournamentStatsType.PvP:
                    localizationId = "form-globalEvent-requirment-name-destroyTroops";
                    break;

                case TournamentStatsType.PvE:
                    localizationId = "form-globalEvent-requirment-name-pve";
                    break;
            }

            return (localizationId != string.Empty) ? Localizer.Instance.Localize(localizationId) : string.Empty;
        }

        /// <summary>
        /// Возвращает список кнопок турнира
        /// </summary>
        public static IEnumerable<TournamentSectorButtonContext> GetTournamentButtons(UserReadContext user, int maxAmount)
        {
            // GetTournamentsToShow is lazy, and so is the Select below, so a new context is built
            // and Set is called each time the result is enumerated.
            var tournaments = TournamentHelper.GetTournamentsToShow(user, maxAmount);

            return tournaments.Select(t =>
            {
                var context = new TournamentSectorButtonContext();

                context.Set(user, t);

                return context;
            });
        }
        #endregion

        #region Получение информации по турниру

        #region Вспомогательные методы

        /// <summary>
        /// Returns the first bonus that the league scale's GetNext gives for a 1-based rating
        /// position, or null when the scale, its result or that first bonus is empty, so callers
        /// can treat null as no prize.
        /// </summary>
        private static QuestBonuses GetTournamentRatingPrize(BonusScale leagueBonuses, int ratingPosition)
        {
            if (leagueBonuses == null || leagueBonuses.Items.Count == 0)
            {
                return null;
            }

            var bonuses = leagueBonuses.GetNext(ratingPosition);

            if (bonuses == null || bonuses.Count == 0)
            {
                return null;
            }

            var bonus = bonuses[0];

            return bonus.IsEmpty() ? null : bonus;
        }
        #endregion
                
        /// <summary>
        /// Возвращает коллекцию участников рейтинга турнира
        /// </summary>
        /// <param name="ratingTop">Топ</param>
        /// <param name="startIndex">Индекс с которого нужно начинать</param>
        /// <param name="leagueBonuses">Список наград по позиции в рейтинге для конкретной лиги</param>
        public static List<RatingItemContext> GetTournamentRatingList(RatingTop ratingTop, int startIndex, BonusScale leagueBonuses)
        {
            var list = new List<RatingItemContext>();

            if (ratingTop == null || ratingTop.Items == null)
            {
                return list;
            }

            // Items are sorted by points, highest first, and the first startIndex are skipped. The
            // index keeps the real rank, so the first shown row gets position startIndex + 1.
            var tournamentRatingList = ratingTop.Items.OrderByDescending(r => r.Points).Where((value, index) => index >= startIndex).Select((value, index) => new { Index = index + startIndex, Value = value });

            foreach (var rating in tournamentRatingList)
            {
                var context = new RatingItemContext();

                // The prize is looked up by the same 1-based position that is shown in the row.
                var bonus = GetTournamentRatingPrize(leagueBonuses, rating.Index + 1);

                context.Set(rating.Value, rating.Index + 1, bonus);

                list.Add(context);
            }

            return list;
        }

        /// <summary>
        /// Возвращает количество участников турнира, которые получают награду по итогам турнира
        /// </summary>
        /// <param name="leaguesRatingsBonuses">Список наград по позиции в рейтинге для всех лиг</param>
        /// <param name="leagueId">Идентификатор лиги</param>
        public static int GetLeagueTopUsersAmount(List<BonusScale> leaguesRatingsBonuses, int leagueId)
        {
            // League ids are 1-based while the bonus list is 0-based, so league 1 reads element 0;
            // ids of 0 or less, or past the list, give 0.
            var bonusIndex = leagueId - 1;

            if (leaguesRatingsBonuses == null || bonusIndex < 0 || leaguesRatingsBonuses.Count <= bonusIndex)
            {
                return 0;
            }

            // The key of the scale's last item is taken as the number of rewarded places and cast
            // to int.
            return (int)leaguesRatingsBonuses[bonusIndex].Items.Last().Key;
        }

        #endregion

        #region Контекст данных по турниру

        /// <summary>
        /// Возвращает текст для кнопки доступа к деталям о требованиях для получения турнирной награды
        /// </summary>
        public static string GetRequirmentButtonText(TournamentStatsType requirmentType)
        {
            // An empty id marks a type with no button text, which the return below turns into an
            // empty string without calling the localizer.
            var localizationId = string.Empty;

            switch (requirmentType)
            {
                case TournamentStatsType.PvP:
                    localizationId = "form-globalEvent-requirment-buttonName-destroyTroops";
                    break;

                case TournamentStatsType.PvE:
                    localizationId = "form-globalEvent-requirment-buttonName-pve";
                    break;
            }

            return (localizationId != string.Empty) ? Localizer.Instance.Localize(localizationId) : string.Empty;
        }

        /// <summary>
        /// Возвращает количество очков собранных очков пользователем
        /// </summary>
        public static long GetTotalCollectedUserPoints(List<TournamentStatisticsItem> points)
        {
            // A null list counts as zero points.
            if (points == null)
            {
                return 0L;
            }

            // Points are summed as double and truncated only once at the end: 12.7 + 3.6 = 16.3
            // returns 16.
            var result = 0.0;

            foreach (var item in points)
            {
                result += item.Points;
            }

            return (long)result;
        }

        /// <summary>
        /// Возвращает текущий множитель
        /// </summary>
        public static double GetPointsToBonusCoeff(Scale<long, double> pointsToBonusCoeffList, long overalCollectedPoints)
        {
            // Without a scale the coefficient is neutral, 1.0.
            if (pointsToBonusCoeffList == null || pointsToBonusCoeffList.Items == null)
            {
                return 1.0;
            }

            // 1.0 is kept while no item key has been reached, for example when the collected
            // points are below every key.
            var coeff = 1.0;

            // Every item is checked and the last one whose key the points reach wins; with keys 0,
            // 1000 and 5000 in that order, 3200 points give the value at 1000.
            foreach (var item in pointsToBonusCoeffList.Items)
            {
                if (overalCollectedPoints >= item.Key)
                {
                    coeff = item.Value;
                }
            }

            return coeff;
        }

        /// <summary>
        /// Возвращает состояние турнира
        /// </summary>
        public static PvpQuestState GetTournamentState(QuestStateId questStateId, bool rewardExistance)
        {
            // Any state other than Completed counts as still in progress, whatever the reward flag
            // says.
            if (questStateId != QuestStateId.Completed)
            {
                return PvpQuestState.InProgress;
            }

            return rewardExistance ? PvpQuestState.Completed_Win : PvpQuestState.Completed_Lose;
        }

        /// <summary>
        /// Возвращает текст для отображения автоматического РВЕ-турнира
        /// </summary>
        public static string GetAutroTournamentText(bool rewardExistance)
        {
            var textId = rewardExistance ? "forms-tournament-successfullyCompleted-description" : "forms-tournament-unsuccessfullyCompleted-description";
            return Localizer.Instance.Localize(textId);
        }

        /// <summary>
        /// Возвращает список отображаемых в турнире требований
        /// </summary>
        public static List<TournamentRequirmentItemContext.Params> GetRequimentsParamsList(QuestCompletionTournament completion)
        {
            // Null is returned instead of an empty list when the completion or either of its lists
            // is missing, so callers must check for null.
            if (completion == null || completion.GatheredUserPoints == null || completion.StatisticsTypes == null)
            {
                return null;
            }

            var paramsList = new List<TournamentRequirmentItemContext.Params>();

            var totalPoints = GetTotalCollectedUserPoints(completion.GatheredUserPoints);
            // Per-type points are shown only when there is more than one requirement type and some
            // points have been collected; otherwise every item gets null points.
            var showPoints = completion.StatisticsTypes.Count > 1 && totalPoints > 0;

            foreach (var statisticsType in completion.StatisticsTypes)
            {
                var type = (TournamentStatsType)statisticsType;
                // A type with no gathered entry shows 0 points.
                var collectedPointsItem = completion.GatheredUserPoints.Find(i => i.StatsType == type);
                var collectedPoints = collectedPointsItem != null ? collectedPointsItem.Points : 0.0;

                // The double points are cast to int?, which drops the fraction: 7.9 shows as 7.
                var prms = new TournamentRequirmentItemContext.Params
                {
                    StatisticsType = type,
                    CollectedPoints = showPoints ? (int?)collectedPoints : null
                };

                paramsList.Add(prms);
            }

            return paramsList;
        }

        /// <summary>
        /// Возвращает время до дедлайна турнира в формате TimeSpan
        /// </summary>
        public static TimeSpan? GetTournamentDeadlineTime(UserReadContext user, QuestState questState)
        {
            if (questState == null)
            {
                return null;
            }

            // The result is the deadline minus the user's normalized time, so it turns negative
            // once the deadline has passed.
            var timeDeadline = questState.TimeDeadline;
            return timeDeadline - user.Normalization.Time;
        }

        /// <summary>
        /// Возвращает время до дедлайна турнира в отформатированном формате
        /// </summary>
        public static string GetTournamentDuration(UserReadContext user, QuestState questState)
        {
            // Completed tournaments show no remaining time.
            if (questState == null || questState.StateId == QuestStateId.Completed)
            {
                return string.Empty;
            }

            var timeSpan = GetTournamentDeadlineTime(user, questState);
            // A remaining time of zero or less yields an empty string, so an expired but not
            // completed tournament also shows nothing.
            return (timeSpan.HasValue && timeSpan.Value.TotalSeconds > 0.0) ? DateFormatHelper.GetDateTimeString(timeSpan.Value, DateFormatModes.ThreeValues) : string.Empty;
        }

        /// <summary>
        /// Возвращает список турниров для информационного отображения
        /// </summary>
        private static IEnumerable<QuestState> GetTournamentsToShow(UserReadContext user, int maxcount = 0)
        {
            // Lazily yields the tournaments that are in progress or completed; maxcount 0 or less
            // means no limit.
            if (user.GlobalEvents.Tournaments != null)
            {
                var count = 0;
                foreach (var tournament in user.GlobalEvents.Tournaments)
                {
                    // The count grows for every tournament examined, including skipped ones, so
                    // maxcount caps how many are looked at rather than how many are returned; with
                    // maxcount 2 and the first one skipped, at most one is yielded.
                    if (maxcount > 0 && count >= maxcount)
                    {
                        yield break;
                    }

                    count++;

                    // Within the hour before a tournament begins it is treated as in progress, so
                    // it is shown before its own state changes.
                    var checkDate = tournament.QuestBeginTime - TimeSpan.FromSeconds(TimeConstants.SecondsInHour);
                    var state = (user.Normalization.Time > checkDate && user.Normalization.Time < tournament.QuestBeginTime) ? QuestStateId.InProgress : tournament.StateId;

                    if (state == QuestStateId.InProgress || state == QuestStateId.Completed)
                    {
                        yield return tournament;
                    }
                }
            }
        }

        /// <summary>
        /// Возвращает текст, который обозначает полученные очки турнира
        /// </summary>
        public static string GetTournamentPointsName(TournamentStatsType statsType)
        {
            switch (statsType)
            {
                case TournamentStatsType.PvP:
                    return Localizer.Instance.Localize("forms-battleResult-trophy-tournament-pvpPoints");

                case TournamentStatsType.PvE:
                    return Localizer.Instance.Localize("forms-battleResult-trophy-tournament-pvePoints");

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Открывает окно турнира
        /// </summary>
        public static void OpenTournament(UserReadContext user, TournamentStatsType statisticsType)
        {
            // With no tournaments the form is not opened and nothing is reported to the user.
            if (user.GlobalEvents.Tournaments == null || user.GlobalEvents.Tournaments.Count == 0)
            {
                return;
            }

            var tournament = GetTournament(user, statisticsType);

            // A type that matches no tournament is also ignored silently.
            if (tournament == null)
            {
                return;
            }

            var state = new TournamentContext.State
            {
                TournamentUserRef = UserRef.Make(user, tournament)
            };
            
            AppViewModel.Forms.Open(FormType.TournamentForm, state);
        }

        /// <summary>
        /// Возвращает QuestState по типу турнира
        /// </summary>
        public static QuestState GetTournament(UserReadContext user, TournamentStatsType statisticsType)
        {
            if (user.GlobalEvents.Tournaments == null)
            {
                return null;
            }

            // Only the first completion of each tournament is inspected, and the first tournament
            // whose statistics types contain the requested type is returned.
            return user.GlobalEvents.Tournaments.FirstOrDefault(
                t => t.Completions != null 
                     && t.Completions[0].Tournament != null 
                     && t.Completions[0].Tournament.StatisticsTypes.Contains(statisticsType));
        }

        /// <summary>
        /// Возвращает текущий коэффициент в прогресс баре
        /// </summary>
        public static double? GetPointsToBonusCoeff(UserReadContext user, QuestState questState)
        {
            // Null is returned when the quest or the first completion's tournament data is
            // missing, and callers then treat the coefficient as unknown.
            var quest = user.Quests[questState.QuestId];

            if (quest == null || questState.Completions == null || questState.Completions[0].Tournament == null)
            {
                return null;
            }

            var completion = questState.Completions[0].Tournament;

            // The overall gathered points, not the user's own per-type points, are matched against
            // the quest's coefficient scale.
            return GetPointsToBonusCoeff(quest.TournamentPointsToBonusCoeff, completion.GatheredOverallPoints);
        }

        /// <summary>
        /// Определяет, изменился ли коэффициент. Если да, то возвращает true
        /// </summary>
        public static bool CheckTournamentBonusCoeffChanges(UserReadContext user, QuestState questState, QuestState otherQuestState)
        {
            var coeff = GetPointsToBonusCoeff(user, questState);

            // A missing coefficient on either side is reported as no change.
            if (!coeff.HasValue)
            {
                return false;
            }

            var otherCoeff = GetPointsToBonusCoeff(user, otherQuestState);

            if (!otherCoeff.HasValue)
            {
                return false;
            }

            // Coefficients are compared after rounding to thousandths, so 1.1004 and 1.1001 both
            // become 1100 and count as unchanged.
            return RoundPoints(coeff.Value) != RoundPoints(otherCoeff.Value);
        }

        private static int RoundPoints(double val)
        {
            return (int)Math.Round(val * 1000.0);
        }

        /// <summary>
        /// Возвращает текст с описанием про процентный множитель
        /// </summary>
        public static string GetProgressDescriptionText(double currentScaleCoeff)
        {
            // Any coefficient above 1 means a bonus step has been reached; exactly 1 or less keeps
            // the plain explanation.
            return currentScaleCoeff > 1 
                ? Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation-coeffWasReached") 
                : Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation");
        }

        /// <summary>
        /// Проверяет, находится ли пользователь в рейтинге на участие в турнире. Если нет - отображает сообщение об ошибке и возвращает false
        /// </summary>
        /// <param name="topUsersAmount">Количество участников турнира, которые получают награду по итогам турнира</param>
        public static bool CheckUserInRatingTop(int ratingPosition, int topUsersAmount)
        {
            // The position is compared as 0-based: with 10 rewarded places, positions 0 to 9 pass
            // and 10 gets the out-of-top message.
            if (ratingPosition >= topUsersAmount)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"),  DialogResult.Ok, true);

                return false;
            }

            // A negative position means the user takes no part in the bonus collection; it reaches
            // this check only when it is below topUsersAmount.
            if (ratingPosition < 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"), DialogResult.Ok, true);
                return false;
            }

            return true;
        }
        #endregion
    }   
}
