/*
 * Drives the alliance tournament ratings tab, showing the ranked alliances of one league at a
 * time. Set reads the quest state's first completion and keeps its league ids and sizes. Refresh
 * then runs two server commands: one for the rating top of the league picked in the dropdown, and
 * one for that league's prize bonuses. Each command calls MarkAsDirty when it succeeds, so a later
 * Refresh continues. The flags _ratingsLoaded, _loadingInProgress and IsLoading stop the same
 * request from starting twice. ShowMyAllianceRating and OnAllianceSearch only set fields and mark
 * the context dirty; Refresh is what acts on them.
 */
using System;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Ratings.Tournaments;
using Assets.Model.Base.Gameplay.Ratings.Tournaments.Alliance;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base;
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Forms.Ratings;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class TournamentAllianceRatingsContext : RefreshableContext, ITournamentTabContext
	{
		public readonly Collection<RatingItemContext> RatingList = new Collection<RatingItemContext>();
        public readonly StringProperty LeagueName = new StringProperty();
        public readonly StringProperty PlaceInRating = new StringProperty();
        public readonly StringProperty SearchText = new StringProperty();
        public readonly BoolProperty NoRatingsMessage = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly BoolProperty ShowMyAllianceButton = new BoolProperty();
        public readonly DropDownContext LeagueDropDown = new DropDownContext();
        public readonly IntProperty SelectedIndex = new IntProperty();

		/// <summary>
		/// True once a non-empty search has been accepted, so that clearing the text resets the
		/// list only when a search was actually applied.
		/// </summary>
		private bool _searchInProgress;

        /// <summary>
        /// Rating ids indexed by dropdown position; GetSelectedRatingType reads this array with
        /// LeagueDropDown.Index.
        /// </summary>
        private RatingType[] _leagueRatingIds;
        private RatingType? _leagueRatingType;
        private string _searchString = string.Empty;
        /// <summary>
        /// The alliance's league as a dropdown index, converted from the tournament's own league id
        /// kept in _allianceLeagueOriginalId.
        /// </summary>
        private int _allianceLeagueIdInList;
        private int _allianceLeagueOriginalId;
        private int _questPrototypeId;
        private int _currentLeagueIndex;
        private int _topLeaguesCount;
        /// <summary>
        /// Size of the rating top for the alliance's own league; CheckLeagueInRatingTop uses it to
        /// decide whether the alliance can be jumped to.
        /// </summary>
        private int _userLeagueCount;
        private bool _ratingsLoaded;
        private bool _loadingInProgress;
        private BonusScale _leagueBonuses;
        private UserRef<QuestState> _questStateRef;
        /// <summary>
        /// Set by ShowMyAllianceRating and cleared by the next Refresh that gets past the loading
        /// checks, so each request takes effect once.
        /// </summary>
        private bool _findMyLeagueRequested;

		/// <summary>
		/// If the reference is null, there is no tournament completion or the quest is missing,
		/// this returns early and keeps all earlier state. Only the first completion is read.
		/// </summary>
		public void Set(UserReadContext user, UserRef<QuestState> questStateRef)
		{
		    if (questStateRef.IsNull)
		        return;

		    var questState = questStateRef.Get(user);

		    if (questState.Completions == null || questState.Completions[0].Tournament == null)
		        return;

		    var quest = user.Quests[questState.QuestId];

		    if (quest == null)
		        return;

		    var tournamentInfo = questState.Completions[0].Tournament;

		    _questStateRef = UserRef.Make(user, questState);
		    _questPrototypeId = questState.PrototypeId;
		    _allianceLeagueOriginalId = tournamentInfo.AllianceLeague;
		    _allianceLeagueIdInList = GlobalEventsHelper.GetGlobalMissionLeagueIdInList(_allianceLeagueOriginalId);
		    _leagueRatingIds = AppModel.Ratings.GetTournamentsAllianceRatingIds(questState.PrototypeId);
		    _leagueRatingType = GetSelectedRatingType();
		    _userLeagueCount = TournamentHelper.GetLeagueTopUsersAmount(quest.TournamentAllianceRatingBonuses,
		                                                                tournamentInfo.AllianceLeague);
		    // The dropdown opens on the alliance's own league.
		    LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, _allianceLeagueIdInList, true, true);

		    // The name is set here only when there are no group rating bonuses; Refresh sets it in
		    // every case once the ratings have loaded.
		    if (quest.TournamentGroupRatingBonuses.IsNullOrEmpty())
		        LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(_allianceLeagueOriginalId));

		    // Resubscribing is needed because Subscribe reads _questStateRef, which was just
		    // replaced.
		    MarkAsDirtyAndResubscribe();
		}

		protected override void Initialize(UserReadContext user)
		{
			LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, _allianceLeagueIdInList, true, true);
		}

		protected override void Subscribe(UserReadContext user)
		{
		    if (_questStateRef.IsNull)
		        return;

		    var questState = _questStateRef.Get(user);

		    Subscriber.Enable(user.Quests.QuestStateChanged, questState);
		}

		/// <summary>
		/// Setting _currentLeagueIndex to -1 makes the next Refresh treat any dropdown index as a
		/// change and reload. Bonuses and search text are cleared as well, so nothing stale from an
		/// earlier showing remains.
		/// </summary>
		protected override void OnEnabled()
        {
            LeagueDropDown.OnItemSelected += MarkAsDirty;
            _leagueBonuses = null;
            _topLeaguesCount = 0;
            _currentLeagueIndex = -1;
            SearchText.Set(String.Empty);
        }

		protected override void OnDisabled()
		{
            LeagueDropDown.OnItemSelected -= MarkAsDirty;
		}

        protected override void Refresh(UserReadContext user)
        {
            if (_questStateRef.IsNull)
                return;

            var questState = _questStateRef.Get(user);

            if (questState.Completions == null || questState.Completions[0].Tournament == null)
                return;

            var quest = user.Quests[questState.QuestId];

            if (quest == null)
                return;

            var tournamentInfo = questState.Completions[0].Tournament;

            // A league change is taken up only while no rating request runs. A switch made during
            // loading is noticed on a later Refresh, after IsLoading is false again.
            if (LeagueDropDown.Index != _currentLeagueIndex && !IsLoading)
            {
                _currentLeagueIndex = LeagueDropDown.Index;
                _ratingsLoaded = false;
            }

            // Example: right after enabling, the dropdown index 0 differs from -1, so
            // _currentLeagueIndex becomes 0 and the rating request starts. The prize request
            // starts only if none is already running.
            if (!_ratingsLoaded && !IsLoading)
			{
                UpdateRatingsTop(quest);

                if (!_loadingInProgress)
                    UpdateLeaguePrizes(questState.PrototypeId);
            }

            // Stops until both requests have finished. Their IfOk handlers mark the context dirty,
            // so this point is reached again later.
            if (_loadingInProgress || !_ratingsLoaded)
                return;

            if (_findMyLeagueRequested && TournamentHelper.CheckLeagueInRatingTop(tournamentInfo, _userLeagueCount))
                LeagueDropDown.SetIndex(_allianceLeagueIdInList);

	        LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(_allianceLeagueOriginalId));
	        PlaceInRating.Set(TournamentHelper.GetLeaguePlaceInRatingString(tournamentInfo));

            var ratingTop = GetSelectedLeagueRating();

            if (ratingTop == null || _leagueRatingType == null)
                return;

            var searching = !String.IsNullOrEmpty(SearchText.Value);
            // The list is filtered by the current search text; an empty text yields the whole top.
            var items = TournamentHelper.GetTournamentAllianceRatingList(user, ratingTop, _leagueBonuses, SearchText.Value).ToArray();
            ShowMyAllianceButton.Set(user.Alliance.HasAlliance);
            // After "find my alliance", selection moves to the alliance's rating position;
            // otherwise it goes to the first row.
            SelectedIndex.Set(_findMyLeagueRequested ? tournamentInfo.AllianceRatingPosition : 0);
            _findMyLeagueRequested = false;

            // A search with no matches shows a message, clears the text and leaves the previous
            // list in place.
            if (searching && items.Length == 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.SafeLocalize("popups-requestReturnNothingPopup-requestIsEmpty"),
                                                    DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                SearchText.Set(string.Empty);
                return;
            }

            RatingList.Set(items);
        }

        private void UpdateLeaguePrizes(int questPrototypeId)
        {
            var getBonusesCmd = new GetTournamentRatingBonusesCmd(questPrototypeId);

            getBonusesCmd.IfStarting(cmd => _loadingInProgress = true)
                         .IfOk(cmd =>
                         {
                             // The prize is looked up by league number, which is the dropdown
                             // index plus one: index 2 gives league 3. The index is read when the
                             // reply arrives.
                             _leagueBonuses = AppModel.Ratings.GetTournamentAlliancePrize(questPrototypeId, _currentLeagueIndex + 1);
                             // The flag is also cleared when the request finishes without
                             // success, so a failed prize request does not block later refreshes.
                             _loadingInProgress = false;
                             MarkAsDirty();
                         })
                         .IfFinished(cmd => _loadingInProgress = false)
                         .Execute();
        }

        /// <summary>
        /// Converts the dropdown index to a rating id and asks for exactly as many entries as that
        /// league's bonus table covers. If the command fails, _ratingsLoaded stays false and the
        /// next Refresh tries again.
        /// </summary>
        private void UpdateRatingsTop(Quest quest)
        {
            var ratingId = GlobalEventsHelper.ConvertDropDownIndexIntoRatingId(LeagueDropDown.Index);
            _topLeaguesCount = TournamentHelper.GetLeagueTopUsersAmount(quest.TournamentAllianceRatingBonuses, ratingId);
            var getRatingsCmd = new GetAlliancesTournamentRatingCmd(ratingId, _topLeaguesCount, _questPrototypeId);

            getRatingsCmd.IfStarting(cmd => IsLoading.Set(true))
                .IfFinished(cmd => IsLoading.Set(false))
                .IfOk(cmd =>
                        {
                            _ratingsLoaded = true;
                            MarkAsDirty();
                        })
                .Execute();
		}

        private RatingTop GetSelectedLeagueRating()
        {
            // Also updates _leagueRatingType, which Refresh checks after this call.
            _leagueRatingType = GetSelectedRatingType();

            return _leagueRatingType != null
                       ? AppModel.Ratings[RatingPeriod.AllTime, (RatingType) _leagueRatingType]
                       : null;
        }

        private RatingType? GetSelectedRatingType()
        {
            var index = LeagueDropDown.Index;

            // Returns null for no selection (-1), ids not yet set, or an index beyond the array.
            if (index < 0 || _leagueRatingIds == null || index >= _leagueRatingIds.Length)
                return null;

            return _leagueRatingIds[index];
        }

		public void ShowMyAllianceRating()
		{
		    QuestCompletionTournament tournamentInfo;

            using (var readUser = AppModel.ReadUser())
            {
                var questState = _questStateRef.Get(readUser);

                if (questState == null ||
                    questState.Completions == null ||
                    questState.Completions[0].Tournament == null)
                {
                    return;
                }

                // The tournament info reference is kept after the read scope ends; only the
                // rating-top check below uses it.
                tournamentInfo = questState.Completions[0].Tournament; 
            }

		    // If the alliance is outside the top, nothing happens and no flag is set.
		    if (!TournamentHelper.CheckLeagueInRatingTop(tournamentInfo, _userLeagueCount))
                return;

		    _findMyLeagueRequested = true;
            MarkAsDirty();
        }

	    /// <summary>
	    /// Example: applying "abc" stores it in _searchString; pressing search again with "abc"
	    /// does nothing; clearing the text resets the list and flags, and the next Refresh shows
	    /// the unfiltered top.
	    /// </summary>
	    public void OnAllianceSearch()
		{
            if (SearchText.Value == _searchString)
		        return;

		    if (string.IsNullOrEmpty(SearchText.Value))
		    {
		        // Empty text with no active search needs no reload.
		        if (!_searchInProgress)
		            return;

		        RatingList.Set(null);
                ResetSearchFlags();
                MarkAsDirty();
		    }
		    else
		    {
		        ResetSearchFlags();
		        _searchString = SearchText.Value;
                _searchInProgress = true;
		        MarkAsDirty();
		    }
		}

        /// <summary>
        /// Moves selection back to the first row and forgets the last applied search.
        /// </summary>
        private void ResetSearchFlags()
        {
            SelectedIndex.Set(0);
            _searchInProgress = false;
            _searchString = String.Empty;
        }
	}
}
