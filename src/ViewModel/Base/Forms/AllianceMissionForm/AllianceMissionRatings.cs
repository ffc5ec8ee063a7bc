/*
 * Builds the sortable list of alliance members and their progress on one mission. Refresh reads
 * each member's progress, wraps it in an AllianceMissionRatingItemContext, sorts by the drop-down
 * choice and publishes the list. It skips the rebuild when the sort has not changed since the last
 * build. While the context is enabled, choosing a drop-down item marks it dirty. OnShowUser
 * toggles between the full list and the player's own row, using _userShown to force the next
 * refresh to restore the full list.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.DropDown;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionRatings : RefreshableContext
    {
        /// <summary>
        /// The sort applied by the last full rebuild; null forces the next refresh to rebuild.
        /// </summary>
        private SortType? _lastSorting;
        /// <summary>
        /// True while only the player's own row is shown.
        /// </summary>
        private bool _userShown;

        private long _missionId;

        public readonly BoolProperty NoRatingsYet = new BoolProperty();
        public readonly BoolProperty ShowMyButtonVisibility = new BoolProperty();
        public readonly DropDownContext MembersDropDown = new DropDownContext();
        public readonly Collection<AllianceMissionRatingItemContext> Members = new Collection<AllianceMissionRatingItemContext>();
        public readonly StringProperty ButtonText = new StringProperty();

        protected override void Initialize(UserReadContext user)
        {
            // The drop-down index is later cast to SortType, so index 0 means Points.
            MembersDropDown.Set(AllianceMissionsHelper.SortingListStrings, 0, true, true);
        }

        protected override void OnEnabled()
        {
            MembersDropDown.OnItemSelected += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            // Clearing the last sort makes the first refresh after re-enabling rebuild the list.
            _lastSorting = null;
            MembersDropDown.OnItemSelected -= MarkAsDirty;
        }

        protected override void Refresh(UserReadContext user)
        {
            if (user.Alliance.IsLoading)
                return;

            var mission = user.Alliance.Missions.GetAllianceMission(_missionId);
            if (mission == null)
                return;

            // With no progress on the mission, the view shows the no-ratings state and the member
            // list is left untouched.
            if (mission.Value <= 0)
            {
                NoRatingsYet.Set(true);
                return;
            }

            // Runs before the skip check, so leaving the own-row view always restores this
            // caption.
            ButtonText.Set(Localizer.Instance.Localize("forms-allianceMembersForm-showMe"));

            var ratingMembers = GetRatingsList(user, mission).ToList();

            var currentSort = (SortType)MembersDropDown.Index;
            // Skip when the list is already built with this sort, unless the own-row filter is
            // active, in which case the full list must be rebuilt.
            if (!_userShown && _lastSorting.HasValue && _lastSorting.Value == currentSort)
                return;

            _userShown = false;

            int i;

            switch (currentSort)
            {
                case SortType.Rank:
                    // Rank sorts ascending by numeric rank, Level and Points sort descending
                    // (negated compare and swapped arguments), and Name uses ordinal string order.
                    // List.Sort is not stable, so ties may come out in any order.
                    ratingMembers.Sort((context, itemContext) => context.Rank.CompareTo(itemContext.Rank));
                    break;
                case SortType.Name:
                    ratingMembers.Sort((context, itemContext) => System.String.CompareOrdinal(context.Name, itemContext.Name));
                    break;
                case SortType.Level:
                    ratingMembers.Sort((context, itemContext) => - context.Level.CompareTo(itemContext.Level));
                    break;
                case SortType.Points:
                    ratingMembers.Sort((context, itemContext) => itemContext.TotalPoints.CompareTo(context.TotalPoints));
                    break;
            }

            _lastSorting = currentSort;

            // The index is assigned after sorting, so it reflects the displayed position.
            for (i = 0; i < ratingMembers.Count; i++)
                ratingMembers[i].SetIndex(i);

            Members.Set(ratingMembers);

            NoRatingsYet.Set(ratingMembers.Count == 0);

            // The show-me button is offered only when ratings exist and the alliance has at least
            // two members.
            ShowMyButtonVisibility.Set(!NoRatingsYet.Value && user.Alliance.Membership.Members.Count > 1);
        }

        public void SetMissionId(long id)
        {
            _missionId = id;
        }

        private IEnumerable<AllianceMissionRatingItemContext> GetRatingsList(UserReadContext user, AllianceMission mission)
        {
            foreach (var member in user.Alliance.Membership.Members)
            {
                // Points are rounded to whole numbers with the default Math.Round, which rounds
                // halves to even, e.g. 2.5 becomes 2.
                var points = user.Alliance.Missions.GetUserProgress(mission, member.UserId);
                var item = new AllianceMissionRatingItemContext();
                item.Set(member.UserId, System.Math.Round(points), member.RankId, member.UserId == user.Id);
                yield return item;
            }
        }

        /// <summary>
        /// A second press asks for a refresh. Because _userShown is still true, Refresh bypasses
        /// its skip check, resets the flag and rebuilds the full list.
        /// </summary>
        public void OnShowUser()
        {
            if (_userShown)
            {
                MarkAsDirty();
                return;
            }

            ButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-showAll"));

            _userShown = true;
            // Filters the published rows down to the player's own row.
            var items = Members.Where(m => m.IsYou.Value);

            Members.Set(items);
        }

        public enum SortType
        {
            Points,
            Rank,
            Level,
            Name
        }
    }
}
