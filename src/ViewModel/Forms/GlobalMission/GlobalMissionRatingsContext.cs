/*
 * Shows the global mission leaderboard of one league at a time, chosen from a drop-down that
 * starts at the player's own league. Initialize caches the mission prototype, the player's league
 * and the league rating ids; Subscribe loads prize data and hooks quest changes and drop-down
 * selection. Refresh works in two passes: when the selected league differs from the one last
 * requested it asks the server for that league's top, and the success callback marks the context
 * dirty so the next Refresh fills RatingList from the stored rating.
 */
using System;

using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings.GlobalMission;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.DropDown;
using Assets.ViewModel.Forms.Ratings;

namespace Assets.ViewModel.Forms.GlobalMission
{
	public class GlobalMissionRatingsContext : RefreshableContext
	{
		public readonly StringProperty LeagueName = new StringProperty();
		public readonly StringProperty PlaceInRating = new StringProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();

		public readonly Collection<RatingItemContext> RatingList = new Collection<RatingItemContext>();
		public readonly DropDownContext LeagueDropDown = new DropDownContext();
		public readonly IntProperty SelectedIndex = new IntProperty();

		/// <summary>
		/// Rating types indexed like the drop-down items; GetSelectedRatingType reads it by
		/// LeagueDropDown.Index.
		/// </summary>
		private RatingType[] _leagueRatingIds;
		private RatingType? _leagueRatingType;
		private int _customIndexInList;
		/// <summary>
		/// The player's league as a drop-down index, converted from the league id kept in
		/// _userLeagueOriginalId.
		/// </summary>
		private int _userLeagueIdInList;
		private int _userLeagueOriginalId;
		private int _questPrototypeId;
		private bool _loadingInProgress;
		/// <summary>
		/// Drop-down index whose top was last requested; -1 means none yet.
		/// </summary>
		private int _currentLeagueIndex;

		protected override void Initialize(UserReadContext user)
		{
			QuestState questState = user.GlobalEvents.GlobalMission;

			// Only the first completion of the mission's quest state is read.
			if (questState == null || questState.Completions == null || questState.Completions[0].GlobalMission == null)
				return;

			_questPrototypeId = questState.PrototypeId;
			QuestCompletionGlobalMission completion = user.GlobalEvents.GlobalMission.Completions[0].GlobalMission;

			_userLeagueOriginalId = completion.UserLeague;
			_userLeagueIdInList = GlobalEventsHelper.GetGlobalMissionLeagueIdInList(completion.UserLeague);
			_leagueRatingIds = AppModel.Ratings.GetGlobalMissionRatingIds(questState.PrototypeId);
			LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames);
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (user.GlobalEvents.GlobalMission == null)
				return;

			LeagueDropDown.SetIndex(_userLeagueIdInList);
			_leagueRatingType = GetSelectedRatingType();
			// When the player's league maps to no rating type, Subscribe stops here: no prizes are
			// loaded and no event is hooked.
			if (!_leagueRatingType.HasValue)
				return;

			// Prize data loads once per subscription; Refresh is skipped until the request ends
			// and then forced by MarkAsDirty.
			new GetRatingsPrizesCmd(_leagueRatingIds)
					.IfStarting(cmd =>
					{
						_loadingInProgress = true;
					})
					.IfFinished(cmd =>
					{
						_loadingInProgress = false;
						MarkAsDirty();
					})
					.Execute();

			_customIndexInList = 0;
			// -1 matches no valid drop-down index, so the first Refresh after the prizes load
			// requests the selected league's top.
			_currentLeagueIndex = -1;

			Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.GlobalMission);
			Subscriber.Enable(h => LeagueDropDown.OnItemSelected += h, h => LeagueDropDown.OnItemSelected -= h);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_loadingInProgress)
				return;

			// Picking another league lands here: the request is sent first, and the list is drawn
			// only on the Refresh its success triggers.
			if (LeagueDropDown.Index != _currentLeagueIndex)
			{
				_currentLeagueIndex = LeagueDropDown.Index;
				UpdateRatingsTop();
			}
			else
			{
				// The league name is that of the player's own league, not of the league selected
				// in the drop-down.
				LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(_userLeagueOriginalId));
				PlaceInRating.Set(GlobalEventsHelper.GetPlaceUserInRating());

				RatingTop leagueRating = GetSelectedLeagueRating();
				if (leagueRating == null || !_leagueRatingType.HasValue)
					return;

				RatingList.Set(GlobalEventsHelper.GetRatingList(leagueRating, _customIndexInList, _leagueRatingType.Value));
			}
		}

		private void UpdateRatingsTop()
		{
			// The helper converts the drop-down index to the server's rating id, which then yields
			// the rating type and the number of top users to fetch.
			int ratingIndex = GlobalEventsHelper.ConvertDropDownIndexIntoRatingId(LeagueDropDown.Index);
			RatingType ratingType = AppModel.Ratings.GetGlobalMissionRatingId(_questPrototypeId, ratingIndex);

			new GetGlobalMissionRatingCmd(ratingIndex, GlobalEventsHelper.GetLeagueTopUsersAmount(ratingType), _questPrototypeId)
						.IfStarting(cmd => IsLoading.Set(true))
						.IfOk(
							cmd =>
								{
									MarkAsDirty();
									IsLoading.Set(false);
								})
						.Execute();
		}

		private RatingTop GetSelectedLeagueRating()
		{
			// Also updates _leagueRatingType, which the list builder and OnClickShowUserInRating
			// rely on.
			_leagueRatingType = GetSelectedRatingType();
			if (!_leagueRatingType.HasValue)
				return null;

			return AppModel.Ratings[RatingPeriod.AllTime, _leagueRatingType.Value];
		}

		private RatingType? GetSelectedRatingType()
		{
			int index = LeagueDropDown.Index;
			// Returns null for an index outside the rating ids, e.g. -1, or 3 when there are three
			// rating ids.
			if (index < 0 || index >= _leagueRatingIds.AotCount())
				return null;

			return _leagueRatingIds[index];
		}

		private void SetCustomRatingIndex(int index)
		{
			_customIndexInList = index;
			MarkAsDirty();
		}

		public void OnClickShowUserInRating()
		{
			// Works only when the current league rating is a top-position type; it switches the
			// drop-down back to the player's league and selects the player's stored position.
			if (_leagueRatingType == null || !_leagueRatingType.Value.IsGlobalMissionTopPosition())
				return;

			LeagueDropDown.SetIndex(_userLeagueIdInList);
			MarkAsDirty();

			SelectedIndex.Set(AppModel.Ratings.GlobalMissionRatingPosition);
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
