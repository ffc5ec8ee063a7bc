/*
 * Builds the alliance member leaderboard for one mission. It makes one row per member with that
 * member's progress, sorts the rows by the drop-down choice, and has a toggle that narrows the
 * list to the current user. While the context is enabled, picking a drop-down item marks it dirty.
 * Refresh rebuilds the rows but keeps the current list when the sort has not changed and show-me
 * mode is off. _lastSorting is cleared on disable, so the next enable always publishes a fresh
 * list.
 */
using Assets.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.Model.Gameplay;
using Gameplay = Assets.Model.Gameplay;
namespace Assets.ViewModel.Base.Forms.AllianceMission
{
	using System;
	using System.Collections.Generic;
	using Assets.Model.Common.Localization;
	using Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Controls.DropDown;
	using Gameplay.Alliances.Data;
	using Common.Misc;
	using Assets.ViewModel.Common.Misc;
	using Dependencies.Utility;
	using System.Linq;

	public class AllianceMissionRatings : RefreshableContext
	{
		public readonly BoolProperty NoRatingsYet = new BoolProperty();
		public readonly BoolProperty ShowMyButtonVisibility = new BoolProperty();
		public readonly DropDownContext MembersDropDown = new DropDownContext();

		public readonly Collection<AllianceMissionRatingItemContext> Members = new Collection<AllianceMissionRatingItemContext>();
		public readonly StringProperty ButtonText = new StringProperty();

		private long _missionId;

		private SortType? _lastSorting;
		private bool _userShown;

		protected override void Initialize(UserReadContext user)
		{
			// Index 0 maps to SortType.Points, because Refresh casts the index straight to the
			// enum.
			this.MembersDropDown.Set(AllianceMissionsHelper.SortingListStrings, 0, true);
		}


		protected override void OnEnabled()
		{
			this.MembersDropDown.OnItemSelected += MarkAsDirty;
		}

		protected override void OnDisabled()
		{
			this._lastSorting = null;
			this.MembersDropDown.OnItemSelected -= MarkAsDirty;
		}

		protected override void Refresh(UserReadContext user)
		{
			// Nothing is updated while alliance data is loading.
			if (user.Alliance.IsLoading)
			{
				return;
			}
			Assets.Model.Base.Gameplay.Alliances.Data.AllianceMission mission = user.Alliance.Missions.GetAllianceMission(this._missionId);
			if (mission == null)
			{
				return;
			}
			// A mission with no progress shows the empty state without building rows.
			if (mission.Value <= 0)
			{
				this.NoRatingsYet.Set(true);
				return;
			}
			this.ButtonText.Set(Localizer.Instance.Localize("forms-allianceMembersForm-showMe"));

			var membersRatingsList = GetRatingsList(user, mission).ToList();
			var sortType = (SortType)this.MembersDropDown.Index;
			// Same sort and not in show-me mode means the published list is kept. After show-me
			// was used, _userShown forces a full rebuild even with the same sort, which restores
			// all members.
			if (!this._userShown && this._lastSorting != null && this._lastSorting.Value == sortType)
			{
				return;
			}
			this._userShown = false;
			// Rank sorts ascending by the enum's integer value. Level sorts descending through the
			// negated comparison. Points sorts descending because the operands are swapped.
			switch (sortType)
			{
				case SortType.Rank:
					membersRatingsList.Sort((context, itemContext) => context.Rank.CompareTo(itemContext.Rank));
					break;
				case SortType.Name:
					membersRatingsList.Sort((context, itemContext) => string.CompareOrdinal(context.Name, itemContext.Name));
					break;
				case SortType.Level:
					membersRatingsList.Sort((context, itemContext) => -context.Level.CompareTo(itemContext.Level));
					break;
				case SortType.Points:
					membersRatingsList.Sort((context, itemContext) => itemContext.TotalPoints.CompareTo(context.TotalPoints));
					break;
				default:
					break;
			}

			this._lastSorting = sortType;
			// Each row's index records its position after sorting.
			for (int i = 0; i < membersRatingsList.Count; i++)
			{
				membersRatingsList[i].SetIndex(i);
			}

			this.Members.Set(membersRatingsList);
			this.NoRatingsYet.Set(membersRatingsList.Count == 0);
			// The show-me button appears only when there are rows and the alliance has more than
			// one member.
			this.ShowMyButtonVisibility.Set(!this.NoRatingsYet.Value && user.Alliance.Membership.Members.Count > 1);
		}

		public void SetMissionId(long id)
		{
			this._missionId = id;
		}

		/// <summary>
		/// Lazy sequence; each member's progress is rounded to a whole number before it is stored
		/// in the row.
		/// </summary>
		private IEnumerable<AllianceMissionRatingItemContext> GetRatingsList(UserReadContext user, Assets.Model.Base.Gameplay.Alliances.Data.AllianceMission mission)
		{
			foreach (var member in user.Alliance.Membership.Members)
			{
				AllianceMissionRatingItemContext item = new AllianceMissionRatingItemContext();
				var points = user.Alliance.Missions.GetUserProgress(mission, member.UserId);
				item.Set(member.UserId, Math.Round(points), member.RankId, member.UserId == user.Id);
				yield return item;
			}
		}

		/// <summary>
		/// Works as a toggle. The first call filters the current rows down to the user's own row
		/// and switches the button label. The second call only marks the context dirty, and the
		/// next Refresh then rebuilds the full list and resets the label.
		/// </summary>
		public void OnShowUser()
		{
			if (this._userShown)
			{
				MarkAsDirty();
				return;
			}
			this.ButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-showAll"));

			this._userShown = true;
			var shownMember = this.Members.Where(m => m.IsYou.Value);
			this.Members.Set(shownMember);
		}

		/// <summary>
		/// Refresh casts the drop-down index directly to this enum, so the member order must match
		/// the order of the drop-down entries.
		/// </summary>
		public enum SortType
		{
			Points,
			Rank,
			Level,
			Name
		}
	}
}
