/*
 * Shows how the members of the user's alliance rank in a tournament quest, sortable through a
 * drop-down, with a toggle that switches between the user's own position and the full list. Set
 * stores the quest state reference and prototype id and marks the context dirty. Refresh then
 * waits until the alliance has loaded. When the rating has not been loaded for the current sort
 * index, it starts a command; on success the command sets a flag and marks dirty again, so the
 * next Refresh builds, sorts and publishes the member list. IsLoading keeps a second load from
 * starting while one is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Ratings.Tournaments.Alliance;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.AllianceMissionForm;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentAllianceMembersRatingContext : RefreshableContext, IContext, ITournamentTabContext
    {
        #region Data

        public enum SortType
        {
            Points,
            Rank,
            Level,
            Name
        }

        #endregion

        /// <summary>
        /// Drop-down index of the last load request; OnEnabled resets it to -1, so the first
        /// Refresh after enabling sees a changed index.
        /// </summary>
        private int _lastSorting;
        private bool _findMeRequested;
        private int _questPrototypeId;
        /// <summary>
        /// Set only by a successful command and cleared whenever the sort index changes.
        /// </summary>
        private bool _ratingsLoaded;
        private UserRef<QuestState> _questStateRef;
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly BoolProperty ShowMyButtonVisibility = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly DropDownContext MembersDropDown = new DropDownContext();
        public readonly Collection<AllianceMissionRatingItemContext> Members = new Collection<AllianceMissionRatingItemContext>();

        public void Set(UserReadContext user, UserRef<QuestState> questStateRef)
        {
            // A null reference stores nothing, so any earlier quest stays in use.
            if (questStateRef.IsNull)
            {
                return;
            }

            _questStateRef = questStateRef;
            var state = questStateRef.Get(user);
            _questPrototypeId = state.PrototypeId;
            // Every call resets the drop-down to its first entry.
            MembersDropDown.Set(AllianceMissionsHelper.SortingListStrings, 0);
            MarkAsDirtyAndResubscribe();
        }

        protected override void OnEnabled()
        {
            // A selection only marks the context dirty; Refresh compares the index with
            // _lastSorting to decide on a reload.
            MembersDropDown.OnItemSelected += MarkAsDirty;
            _lastSorting = -1;
            _findMeRequested = false;
            ButtonText.Set(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-showMeInRating"));
        }

        protected override void OnDisabled()
        {
            MembersDropDown.OnItemSelected -= MarkAsDirty;
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (_questStateRef.IsNull)
            {
                return;
            }

            Subscriber.Enable(user.Quests.QuestStateChanged, _questStateRef.Get(user));
        }

        protected override void Refresh(UserReadContext user)
        {
            if (user.Alliance.IsLoading || _questStateRef.IsNull)
            {
                return;
            }

            QuestState state = _questStateRef.Get(user);

            // Only the first completion is read; without it, or without its tournament data, the
            // list is left unchanged.
            if (state.Completions == null || state.Completions[0].Tournament == null)
                return;

            QuestCompletionTournament completion = state.Completions[0].Tournament;

            // If the user picks index 2 while _lastSorting is 0 and nothing is loading, the index
            // is recorded and a reload follows. A change made during a load is picked up by the
            // refresh that follows that load.
            if (MembersDropDown.Index != _lastSorting && !IsLoading)
            {
                _lastSorting = MembersDropDown.Index;
                _ratingsLoaded = false;
            }

            if (!_ratingsLoaded && !IsLoading)
            {
                UpdateRatingsTop(user);
            }

            // The list waits for the command callback, which sets _ratingsLoaded and marks the
            // context dirty.
            if (!_ratingsLoaded)
            {
                return;
            }

            List<AllianceMissionRatingItemContext> ratings = GetRatingsList(user, completion);
            Members.Set(ratings);
            // The button shows only for a non-empty list when the alliance has more than one
            // member.
            ShowMyButtonVisibility.Set(ratings != null && ratings.Count > 0 && user.Alliance.Membership.Members.Count > 1);
        }

        private List<AllianceMissionRatingItemContext> GetRatingsList(UserReadContext user, QuestCompletionTournament completion)
        {
            RatingTop top = GetRatingTop(user);

            // A missing rating top, no items, no item with positive points, or alliance overall
            // points of zero or less yields null, and Members is then set to null.
            if (top == null || top.Items == null || top.Items.Count == 0 ||
                top.Items.FirstOrDefault(i => i.Points > 0) == null ||
                completion == null || completion.AllianceOverallPoints <= 0)
            {
                return null;
            }

            // _findMeRequested is passed on, so the toggle changes which members the list holds.
            List < AllianceMissionRatingItemContext > items = TournamentHelper.GetAllianceMembersRatingList(user, top, _findMeRequested).ToList();
            // The cast maps drop-down index 0 to Points, 1 to Rank, 2 to Level and 3 to Name.
            return TournamentHelper.SortAllianceRatingMembers(items, (SortType) MembersDropDown.Index);
        }

        private RatingTop GetRatingTop(UserReadContext user)
        {
            if (user.Alliance == null )
            {
                return null;
            }

            // The rating id comes from the quest prototype and the alliance id and is looked up in
            // the all-time period.
            var ratingType = (RatingType)AppModel.Ratings.GetAllianceUsersRatingId(_questPrototypeId, user.Alliance.Id);

            return AppModel.Ratings[RatingPeriod.AllTime, ratingType];
        }

        private void UpdateRatingsTop(UserReadContext user)
        {
            if (user.Alliance == null || user.Alliance.Membership == null || user.Alliance.Membership.Members == null)
            {
                return;
            }

            var cmd = new GetAlliancesUsersTournamentRatingCmd(user.Alliance.Membership.Members.Count, _questPrototypeId, user.Alliance.Id);
            // IsLoading is true from start to finish; only an OK result marks the rating as loaded
            // and triggers a rebuild.
            cmd.IfStarting(cmd1 => IsLoading.Set(true)).IfFinished(cmd1 => IsLoading.Set(false)).IfOk(cmd12 =>
            {
                _ratingsLoaded = true;
                MarkAsDirty();
            }).Execute();
        }


        /// <summary>
        /// Toggles _findMeRequested, sets the button label for the state the next press switches
        /// to, and marks the context dirty so Refresh rebuilds the list with the new flag.
        /// </summary>
        public void OnShowUser()
        {
            if (_findMeRequested)
            {
                ButtonText.Set(Localizer.Instance.Localize("forms-allianceMembersForm-showMe"));
                _findMeRequested = false;
                MarkAsDirty();
                return;
            }

            ButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-showAll"));
            _findMeRequested = true;
            MarkAsDirty();
        }
    }
}
