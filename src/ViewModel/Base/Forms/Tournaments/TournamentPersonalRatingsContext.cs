/*
 * Personal ratings tab of the tournament form. Set captures the quest state's league data and
 * rating ids and marks the context dirty. Refresh then sends server commands for the rating top
 * and the prize table, and once both have finished it fills the list, the place text and the
 * selected row. In the old mode the league comes from a drop-down; in the new mode it is the
 * user's own league and group, with a super-league view toggled by ShowPersonalRating and
 * ShowSuperRating. The flags _ratingsLoaded, _loadingInProgress and IsLoading keep requests from
 * repeating, and _findMeRequested carries a find-me request into the next Refresh.
 */
using System;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Ratings.Tournaments;
using Assets.Model.Base.Gameplay.Ratings.Tournaments.SperLeague;
using Assets.Model.Base.Gameplay.Ratings.Tournaments.UserGroups;
using Assets.Model.Base.Gameplay.Ratings.Tournaments.User;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Forms.Ratings;
using Assets.Model.Common.Misc;
using BonusScale = Assets.Model.Base.Gameplay.Quests.BonusScale;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentPersonalRatingsContext : RefreshableContext, ITournamentTabContext
    {
        /// <summary>
        /// Rating types per league, indexed by the drop-down position (see GetSelectedRatingType).
        /// </summary>
        private RatingType[] _leagueRatingIds;
        private RatingType? _leagueRatingType;
        private int _userLeagueIdInList;
        private int _userLeagueOriginalId;
        private int _questPrototypeId;
        /// <summary>
        /// Index whose ratings are loaded or loading. It is reset to -1 on enable so the first
        /// Refresh with a valid index triggers a load.
        /// </summary>
        private int _currentLeagueIndex;
        /// <summary>
        /// Number of top entries requested by the last rating command. CheckUserInRatingTop also
        /// uses it to test whether the user appears in the list.
        /// </summary>
        private int _topUsersCount;
        private bool _isSuperRatingTab;
        private bool _ratingsLoaded;
        private bool _loadingInProgress;
        /// <summary>
        /// Prize scale for the personal list. It is cleared on enable and filled by
        /// UpdateLeaguePrizes.
        /// </summary>
        private BonusScale _leagueBonuses;
        /// <summary>
        /// State that keeps rating info. Can change at runtime.
        /// </summary>
        private UserRef<QuestState> _questStateRef;
        private bool _isNewTournamentRatings;
        /// <summary>
        /// Set by ShowUserInRating and consumed by the next Refresh that has loaded data.
        /// </summary>
        private bool _findMeRequested;
        public readonly StringProperty LeagueName = new StringProperty();
        public readonly StringProperty PlaceInRating = new StringProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly Collection<RatingItemContext> RatingList = new Collection<RatingItemContext>();
        public readonly DropDownContext LeagueDropDown = new DropDownContext();
        public readonly IntProperty SelectedIndex = new IntProperty();
        public readonly BoolProperty IsNewTournamentRatings = new BoolProperty();

        public TournamentPersonalRatingsContext()
        {
        }

        public void Set(UserReadContext user, UserRef<QuestState> questStateRef)
        {
            if (questStateRef.IsNull)
            {
                return;
            }

            var questState = questStateRef.Get(user);
            if (questState.Completions == null || questState.Completions[0].Tournament == null)
            {
                return;
            }
            var quest = user.Quests[questState.QuestId];
            var completion = questState.Completions[0].Tournament;

            _questStateRef = UserRef.Make(user, questState);
            _questPrototypeId = questState.PrototypeId;
            _userLeagueOriginalId = completion.UserLeague;
            // Converts the user's league id into its position in the league drop-down.
            _userLeagueIdInList = GlobalEventsHelper.GetGlobalMissionLeagueIdInList(completion.UserLeague);
            _leagueRatingIds = AppModel.Ratings.GetUserLeagueRatingIds(questState.PrototypeId);
            _leagueRatingType = GetSelectedRatingType();
            // A non-empty group bonus table switches to the new group-rating mode. The league name
            // label is only filled in the old mode.
            _isNewTournamentRatings = !quest.TournamentGroupRatingBonuses.IsNullOrEmpty();
            IsNewTournamentRatings.Set(_isNewTournamentRatings);

            // Starts the drop-down at the user's own league.
            LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, _userLeagueIdInList, true, true);

            if (!_isNewTournamentRatings) LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(_userLeagueOriginalId));

            MarkAsDirtyAndResubscribe();
        }

        protected override void Initialize(UserReadContext user)
        {
            // Reapplies the league names and the user's league index to the drop-down.
            LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, _userLeagueIdInList, true, true);
        }

        protected override void OnEnabled()
        {
            // A drop-down selection marks the context dirty so Refresh sees the new index. The
            // cached prizes, top size and loaded index are reset each time the tab is enabled,
            // which forces a fresh load.
            LeagueDropDown.OnItemSelected += MarkAsDirty;
            _leagueBonuses = null;
            _topUsersCount = 0;
            _currentLeagueIndex = -1;
        }

        protected override void OnDisabled()
        {
            // Mirrors the subscription made in OnEnabled so the handler is not attached twice.
            LeagueDropDown.OnItemSelected -= MarkAsDirty;
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (_questStateRef.IsNull)
            {
                return;
            }
            var questState = _questStateRef.Get(user);
            Subscriber.Enable(user.Quests.QuestStateChanged, questState);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_questStateRef.IsNull)
            {
                return;
            }
            var questState = _questStateRef.Get(user);
            if (questState.Completions == null || questState.Completions[0].Tournament == null)
            {
                return;
            }
            var completion = questState.Completions[0].Tournament;
            var quest = user.Quests[questState.QuestId];
            if (quest == null)
            {
                return;
            }

            // In the new mode the league is always the user's own; in the old mode it follows the
            // drop-down. A change seen while IsLoading is true is not recorded and is picked up on
            // a later Refresh.
            var index = _isNewTournamentRatings ? completion.UserLeague : LeagueDropDown.Index;
            if (index != _currentLeagueIndex && !IsLoading)
            {
                _currentLeagueIndex = index;
                _ratingsLoaded = false;
            }

            // The prize request starts only when none is already pending. If a rating command
            // fails, _ratingsLoaded stays false and the next Refresh tries again.
            if (!_ratingsLoaded && !IsLoading)
            {
                UpdateRatingsTop(quest, completion);
                if (!_loadingInProgress)
                {
                    UpdateLeaguePrizes(questState.PrototypeId, completion);
                }
            }

            // Nothing is shown until the rating top has loaded and no prize request is pending.
            if (_loadingInProgress || !_ratingsLoaded)
            {
                return;
            }

            // For a find-me request with the user inside the loaded top, the drop-down jumps back
            // to the user's league.
            if (_findMeRequested && CheckUserInRatingTop(completion))
            {
                LeagueDropDown.SetIndex(_userLeagueIdInList);
            }

            PlaceInRating.Set(TournamentHelper.GetUserPlaceInRatingString(completion, _isSuperRatingTab));

            RatingTop ratingTop;
            if (_isNewTournamentRatings)
            {
                ratingTop = GetSelectedLeagueRatingNew(_questPrototypeId, completion.UserLeague);
            }
            else
            {
                ratingTop = GetSelectedLeagueRatingOld();
                // In the old mode an index with no known rating type stops the refresh.
                if (_leagueRatingType == null)
                {
                    return;
                }
            }

            if (ratingTop == null)
            {
                return;
            }

            // The personal list uses the cached league prizes; the super tab uses the quest's
            // super-league bonuses.
            RatingList.Set(TournamentHelper.GetTournamentRatingList(user, ratingTop, 
                !_isSuperRatingTab
                    ? _leagueBonuses
                    : quest.TournamentSuperleagueBonuses));

            // Every Refresh selects row 0 unless a find-me request is pending. In that case it
            // selects the user's position in the personal or super rating. The flag is then
            // cleared, so later refreshes go back to the top.
            SelectedIndex.Set(!_findMeRequested
                ? 0
                : !_isSuperRatingTab
                    ? completion.UserRatingPosition
                    : completion.SuperLeagueRatingPosition);
            _findMeRequested = false;
        }

        private void UpdateLeaguePrizes(int questPrototypeId, QuestCompletionTournament completion)
        {
            new GetTournamentRatingBonusesCmd(questPrototypeId)
                .IfStarting(cmd => { _loadingInProgress = true; })
                .IfFinished(cmd => { _loadingInProgress = false; })
                .IfOk(cmd =>
                {
                    // In the old mode the league number is the loaded index plus one, so drop-down
                    // index 0 asks for league 1. The new mode looks prizes up by the user's group
                    // instead.
                    _leagueBonuses = !_isNewTournamentRatings
                        ? AppModel.Ratings.GetTournamentUserPrize(questPrototypeId, _currentLeagueIndex + 1)
                        : AppModel.Ratings.GetTournamentGroupPrize(questPrototypeId, completion.UserGroup.Value);
                    _loadingInProgress = false;
                    // Triggers a Refresh that can render now that prizes are known.
                    MarkAsDirty();
                })
                .Execute();
        }

        /// <summary>
        /// Sends one of three rating commands and records the requested top size in _topUsersCount.
        /// The new mode asks for either the super league or the user's group within its league; the
        /// old mode converts the drop-down index into a rating id.
        /// </summary>
        private void UpdateRatingsTop(Quest quest, QuestCompletionTournament completion)
        {
            TournamentsRatingsCmd cmd;
            if (_isNewTournamentRatings)
            {
                if (_isSuperRatingTab)
                {
                    _topUsersCount = TournamentHelper.GetSuperLeagueTopUsersAmount(quest.TournamentSuperleagueBonuses);
                    cmd = new GetSuperLeagueTournamentRatingCmd(_questPrototypeId, completion.UserLeague,
                        _topUsersCount);
                }
                else
                {
                    _topUsersCount = TournamentHelper.GetGroupTopUsersAmount(quest.TournamentGroupRatingBonuses,
                        completion.UserGroup.Value);
                    cmd = new GetUserGroupsTournamentRatingCmd(_questPrototypeId, completion.UserLeague,
                        completion.UserGroup.Value, _topUsersCount);
                }
            }
            else
            {
                var currentRatingType = GlobalEventsHelper.ConvertDropDownIndexIntoRatingId(LeagueDropDown.Index);
                _topUsersCount =
                    TournamentHelper.GetLeagueTopUsersAmount(quest.TournamentUserRatingToBonuses, currentRatingType);
                cmd = new GetUsersTournamentRatingCmd(_questPrototypeId, currentRatingType, _topUsersCount);
            }

            cmd.IfStarting(_ => { IsLoading.Set(true); })
                .IfFinished(_ => { IsLoading.Set(false); })
                .IfOk(_ =>
                {
                    // Success marks the ratings loaded and dirties the context so Refresh renders
                    // them.
                    _ratingsLoaded = true;
                    MarkAsDirty();
                })
                .Execute();
        }

        private RatingTop GetSelectedLeagueRatingOld()
        {
            // Also refreshes _leagueRatingType, which Refresh checks right after this call.
            _leagueRatingType = GetSelectedRatingType();
            return _leagueRatingType.HasValue
                ? AppModel.Ratings[RatingPeriod.AllTime, _leagueRatingType.Value]
                : null;
        }

        private RatingTop GetSelectedLeagueRatingNew(int prototypeId, int league)
        {
            // The group rating is keyed by prototype and league, the super-league rating by
            // prototype only. Both are read from the all-time ratings.
            var ratingId = !_isSuperRatingTab
                ? AppModel.Ratings.GetUserGroupLeagueRatingId(prototypeId, league)
                : AppModel.Ratings.GetSuperLeagueRatingId(_questPrototypeId);
            return AppModel.Ratings[RatingPeriod.AllTime, (RatingType) ratingId];
        }

        private RatingType? GetSelectedRatingType()
        {
            var index = LeagueDropDown.Index;
            // Returns null for a negative index, missing ids or an index past the end of the
            // array.
            if (index < 0 || _leagueRatingIds == null || index >= _leagueRatingIds.Length)
            {
                return null;
            }
            return _leagueRatingIds[index];
        }

        /// <summary>
        /// Does nothing if already in this mode. Otherwise it clears the list and forces a reload
        /// of the other rating.
        /// </summary>
        public void ShowPersonalRating()
        {
            if (!_isSuperRatingTab)
            {
                return;
            }
            _isSuperRatingTab = false;
            _ratingsLoaded = false;
            RatingList.Set(null);
            MarkAsDirty();
        }

        public void ShowSuperRating()
        {
            if (_isSuperRatingTab)
            {
                return;
            }
            _isSuperRatingTab = true;
            _ratingsLoaded = false;
            RatingList.Set(null);
            MarkAsDirty();
        }

        /// <summary>
        /// Checks the user's position against the top size requested for the current mode.
        /// </summary>
        private bool CheckUserInRatingTop(QuestCompletionTournament completion)
        {
            return !_isSuperRatingTab
                ? TournamentHelper.CheckUserInRatingTop(completion, _topUsersCount)
                : TournamentHelper.CheckUserInSuperRatingTop(completion, _topUsersCount);
        }

        public void ShowUserInRating()
        {
            QuestCompletionTournament completion;
            // Reads the current completion inside a user read scope that ends before the checks
            // below.
            using (var user = AppModel.ReadUser())
            {
                var questState = _questStateRef.Get(user);
                if (questState.Completions == null || questState.Completions[0].Tournament == null)
                {
                    return;
                }
                completion = questState.Completions[0].Tournament;
            }

            // A user outside the loaded top cannot be scrolled to, so the request is dropped.
            if (!CheckUserInRatingTop(completion))
            {
                return;
            }
            _findMeRequested = true;
            MarkAsDirty();
        }

        public void OnClickShowTop()
        {
            // With an empty list there is no row 0 to select.
            if (RatingList.Count == 0)
            {
                return;
            }
            SelectedIndex.Set(0);
            MarkAsDirty();
        }
    }
}
