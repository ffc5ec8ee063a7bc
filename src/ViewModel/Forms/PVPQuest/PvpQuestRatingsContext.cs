/*
 * Shows the ratings of a PvP quest, one league at a time. Initialize reads the user's first PvP
 * completion to get the quest prototype, the user's league and the rating ids for each league, and
 * fills the league dropdown. Subscribe selects the user's league, asks for the rating prizes and
 * hooks up the quest-state and dropdown events. After that, each Refresh does one of two things:
 * if the dropdown index changed since the last call, it requests that league's top list; otherwise
 * it fills the league name, place and list from the model. Both requests call MarkAsDirty on
 * success, which starts the next Refresh.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings.PvP;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Ratings;
using Assets.ViewModel.Base.Controls.DropDown;

namespace Assets.ViewModel.Forms.PVPQuest
{
    public class PvpQuestRatingsContext : RefreshableContext
    {
        #region Values

        //Внутренние поля
        private RatingType[] _leagueRatingIds;
        /// <summary>
        /// Rating type for the dropdown's current index. It is null when there are no ids or the
        /// index is out of range, and then Refresh and OnClickShowUserInRating stop early.
        /// </summary>
        private RatingType? _leagueRatingType;
        private int _customIndexInList;
        /// <summary>
        /// The user's league turned into its position in the dropdown list, so it can be
        /// preselected and reselected.
        /// </summary>
        private int _userLeagueIdInList;
        private int _userLeagueOriginalId;
        private int _questPrototypeId;
        /// <summary>
        /// Set while the prize request runs. Refresh returns at once while it is set.
        /// </summary>
        private bool _loadingInProgress;
        /// <summary>
        /// The dropdown index of the last top request. Subscribe sets it to -1, so the first
        /// Refresh always sees a change and fetches a top list.
        /// </summary>
        private int _currentLeagueIndex;

        //Данные
        public readonly StringProperty LeagueName = new StringProperty();
        public readonly StringProperty PlaceInRating = new StringProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly Collection<RatingItemContext> RatingList = new Collection<RatingItemContext>();
        public readonly DropDownContext LeagueDropDown = new DropDownContext();

        public readonly IntProperty SelectedIndex = new IntProperty();

        #endregion

        #region Initialization

        protected override void Initialize(UserReadContext user)
        {
            var info = user.GlobalEvents.PvP;
            // An early return leaves _leagueRatingIds null, so GetSelectedRatingType gives null
            // and Subscribe stops before enabling any events.
            if (info == null || info.Completions == null || !info.Completions.Any() || info.Completions[0].PvP == null)
                return;

            _questPrototypeId = info.PrototypeId;

            var completion = user.GlobalEvents.PvP.Completions[0].PvP;

            _userLeagueOriginalId = completion.UserLeague;
            _userLeagueIdInList = GlobalEventsHelper.GetPvpLeagueIdInList(completion.UserLeague);
            _leagueRatingIds = AppModel.Ratings.GetPvpRatingIds(info.PrototypeId);
            LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames);
        }


        protected override void Subscribe(UserReadContext user)
        {
            if (user.GlobalEvents.PvP == null)
                return;

            // The index must be set before GetSelectedRatingType reads it on the next line.
            LeagueDropDown.SetIndex(_userLeagueIdInList);

            _leagueRatingType = GetSelectedRatingType();

            if (_leagueRatingType == null)
                return;

            UpdateRatingsPrizes();
            _customIndexInList = 0;
            _currentLeagueIndex = -1;

            Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.PvP);
            Subscriber.Enable(h => LeagueDropDown.OnItemSelected += h, h => LeagueDropDown.OnItemSelected -= h);
        }


        protected override void Refresh(UserReadContext user)
        {
            if (_loadingInProgress)
                return;

            // Example: the user's league is at position 2 and Subscribe left this at -1. The first
            // Refresh sees 2 != -1, stores 2, sends the top request and returns. The request's
            // IfOk marks the context dirty, and the next Refresh fills the list.
            if (LeagueDropDown.Index != _currentLeagueIndex)
            {
                _currentLeagueIndex = LeagueDropDown.Index;
                UpdateRatingsTop();
                return;
            }

            // The header always shows the user's own league, whichever league the dropdown shows.
            LeagueName.Set(GlobalEventsHelper.GetPvpLeagueName(_userLeagueOriginalId));
            
            PlaceInRating.Set(PvpQuestHelper.GetUserPlaceInRating());
            
            var rating = GetSelectedLeagueRating();

            if (rating == null || _leagueRatingType == null)
                return;

            // The list is built from the rating of the selected league, starting at
            // _customIndexInList, which Subscribe resets to 0.
            RatingList.Set(GlobalEventsHelper.GetRatingList(rating, _customIndexInList, _leagueRatingType.Value));
        }
        #endregion

        #region Updates

        private void UpdateRatingsPrizes()
        {
            // _loadingInProgress is cleared only in the IfOk branch, so Refresh keeps returning
            // early until the command reports success.
            new GetRatingsPrizesCmd(_leagueRatingIds)
                .IfStarting(cmd => { _loadingInProgress = true; })
                .IfOk(cmd =>
                {
                    _loadingInProgress = false;
                    MarkAsDirty();
                })
                .Execute();

        }

        private void UpdateRatingsTop()
        {
            // This rating id is used only to decide how many top users to request.
            var ratingId = AppModel.Ratings.GetGlobalMissionRatingId(_questPrototypeId, LeagueDropDown.Index);

            new GetPvPRatingCmd(LeagueDropDown.Index,
                GlobalEventsHelper.GetLeagueTopUsersAmount(ratingId), _questPrototypeId)
            .IfStarting(cmd => { IsLoading.Set(true); })
                .IfOk(cmd =>
                {
                    MarkAsDirty();
                    IsLoading.Set(false);
                })
                .Execute();
        }
        #endregion

        private RatingTop GetSelectedLeagueRating()
        {
            _leagueRatingType = GetSelectedRatingType();
            // Also updates the cached _leagueRatingType as a side effect, then reads the all-time
            // top for that type.
            return _leagueRatingType == null ? null : AppModel.Ratings[RatingPeriod.AllTime, _leagueRatingType.Value];
        }

        private RatingType? GetSelectedRatingType()
        {
            if (_leagueRatingIds == null)
                return null;
            var leagueIndex = LeagueDropDown.Index;
            if (leagueIndex < 0 || leagueIndex >= _leagueRatingIds.AotCount())
                return null;
            return _leagueRatingIds[leagueIndex];
        }

        public void OnClickShowUserInRating()
        {
            // Does nothing unless a league is selected and GlobalEventsHelper accepts its rating
            // type.
            if (_leagueRatingType == null || !GlobalEventsHelper.IsPvpQuestTopPosition(_leagueRatingType.Value)) 
                return;

            // Switching back to the user's league changes the dropdown index, so the next Refresh
            // fetches that league's top list first.
            LeagueDropDown.SetIndex(_userLeagueIdInList);

            SelectedIndex.Set(AppModel.Ratings.PvpRatingPosition);
            MarkAsDirty();
        }

        public void OnClickShowTop()
        {
            // With an empty list there is no top entry to select.
            if (!RatingList.AotAny()) 
                return;

            SelectedIndex.Set(0);
            MarkAsDirty();
        }
    }
}
