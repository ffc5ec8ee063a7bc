/*
 * Shows leaderboards for the global mission's leagues, with a drop-down to pick the league.
 * Initialize caches the mission prototype id, the user's league and the rating type for each
 * league, and fills the drop-down. Subscribe selects the user's league, starts a prize request and
 * resets the tracked league index. Refresh works in two passes: a changed drop-down index starts a
 * request for that league's top, and the refresh that follows the request's success fills
 * RatingList.
 */
namespace Assets.ViewModel.Base.Forms.GlobalMission
{
	using System;

	using Assets.Dependencies.Utility;
	using Assets.Model.Base.Common.Misc;
	using Assets.Model.Common.Misc;
	using Assets.Model;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Gameplay;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.Model.Gameplay.Quests.Data;
	using Assets.Model.Base.Gameplay.Ratings;
	using Assets.Model.Gameplay.Ratings;
	using Assets.Model.Gameplay.Ratings.GlobalMission;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Base.Controls.DropDown;
	using Assets.ViewModel.Base.Forms.Ratings;
	using Assets.ViewModel.Forms.Ratings;

	public class GlobalMissionRatingsContext : RefreshableContext
	{
		public readonly StringProperty LeagueName = new StringProperty();
		public readonly StringProperty PlaceInRating = new StringProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();

		public readonly Collection<RatingItemContext> RatingList = new Collection<RatingItemContext>(); // top
		public readonly DropDownContext LeagueDropDown = new DropDownContext();
		public readonly IntProperty SelectedIndex = new IntProperty();

		/// <summary>
		/// Rating type for each drop-down index; GetSelectedRatingType indexes it with
		/// LeagueDropDown.Index.
		/// </summary>
		private RatingType[] _leagueRatingIds;
		private RatingType? _leagueRatingType;
		private int _customIndexInList;
		/// <summary>
		/// The user's league as a drop-down index. _userLeagueOriginalId keeps the raw league
		/// value, which is used to look up the league name.
		/// </summary>
		private int _userLeagueIdInList;
		private int _userLeagueOriginalId;
		private int _questPrototypeId;

		private bool _loadingInProgress;
		/// <summary>
		/// Drop-down index of the last league whose top was requested; -1 means none has been
		/// requested yet.
		/// </summary>
		private int _currentLeagueIndex;

		protected override void Initialize(UserReadContext user)
		{
			var questState = user.GlobalEvents.GlobalMission;

			if (questState == null || questState.Completions == null || questState.Completions[0].GlobalMission == null)
			{
				return;
			}

			_questPrototypeId = questState.PrototypeId;
			var completion = user.GlobalEvents.GlobalMission.Completions[0].GlobalMission;

			_userLeagueOriginalId = completion.UserLeague;
			_userLeagueIdInList = GlobalEventsHelper.GetGlobalMissionLeagueIdInList(completion.UserLeague);
			_leagueRatingIds = AppModel.Ratings.GetGlobalMissionRatingIds(questState.PrototypeId);

			LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames);
		}

		protected override void OnEnabled()
		{
			// Any league pick makes the next Refresh compare indices and load that league's top.
			// The handler is removed again in OnDisabled.
			LeagueDropDown.OnItemSelected += MarkAsDirty;
		}

		protected override void OnDisabled()
		{
			LeagueDropDown.OnItemSelected -= MarkAsDirty;
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (user.GlobalEvents.GlobalMission == null)
			{
				return;
			}

			// Subscribe starts on the user's own league.
			LeagueDropDown.SetIndex(_userLeagueIdInList);

			_leagueRatingType = GetSelectedRatingType();

			if (!_leagueRatingType.HasValue)
			{
				return;
			}

			// Loads the prizes for all leagues; until the request ends Refresh does nothing, and
			// then it marks the view dirty again.
			new GetRatingsPrizesCmd(_leagueRatingIds).IfStarting((cmd) =>
				{
					_loadingInProgress = true;
				}).IfFinished((cmd) =>
				{
					_loadingInProgress = false;
					MarkAsDirty();
				}).Execute();

			_customIndexInList = 0;
			// Resetting to -1 makes the first Refresh see the index as changed, so it requests the
			// top for the user's league.
			_currentLeagueIndex = -1;

			Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.GlobalMission);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_loadingInProgress)
			{
				return;
			}

			// When the league has changed, only the request is started and the method returns;
			// RatingList is filled on the refresh after the request succeeds. Example: switching
			// from index 0 to 2 sets _currentLeagueIndex to 2 and sends the request, and the next
			// refresh finds 2 equal to 2 and builds the list.
			if (LeagueDropDown.Index != _currentLeagueIndex)
			{
				_currentLeagueIndex = LeagueDropDown.Index;
				UpdateRatingsTop();
				return;
			}

			// The league name shown here is the user's own league, not the one selected in the
			// drop-down.
			LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(_userLeagueOriginalId));
			PlaceInRating.Set(GlobalEventsHelper.GetUserPlaceInRatingString(AppModel.Ratings.GlobalMissionRatingPosition));

			var selectedLeagueRating = GetSelectedLeagueRating();

			if (selectedLeagueRating == null || !_leagueRatingType.HasValue)
			{
				return;
			}

			RatingList.Set(GlobalEventsHelper.GetRatingList(selectedLeagueRating, _customIndexInList, _leagueRatingType.Value));
		}

		private void UpdateRatingsTop()
		{
			// The helper maps the drop-down index to a rating id. That id plus the prototype gives
			// the rating type, which decides how many top users to request.
			var ratingId = GlobalEventsHelper.ConvertDropDownIndexIntoRatingId(LeagueDropDown.Index);
			var ratingType = AppModel.Ratings.GetGlobalMissionRatingId(_questPrototypeId, ratingId);
			var usersAmount = GlobalEventsHelper.GetLeagueTopUsersAmount(ratingType);

			new GetGlobalMissionRatingCmd(ratingId, usersAmount, _questPrototypeId).IfStarting((cmd) =>
				{
					IsLoading.Set(true);
				}).IfOk((cmd) =>
				{
					MarkAsDirty();
					IsLoading.Set(false);
				}).Execute();
		}

		private RatingTop GetSelectedLeagueRating()
		{
			// Also updates _leagueRatingType, so OnClickShowUserInRating checks the league that is
			// currently selected.
			_leagueRatingType = GetSelectedRatingType();

			if (!_leagueRatingType.HasValue)
			{
				return null;
			}

			return AppModel.Ratings[RatingPeriod.AllTime, _leagueRatingType.Value];
		}

		private RatingType? GetSelectedRatingType()
		{
			var index = LeagueDropDown.Index;

			// Out-of-range indices give null. With three rating ids, index 2 maps to the last one,
			// while index 3 or -1 gives null.
			if (index < 0 || index >= _leagueRatingIds.Length)
			{
				return null;
			}

			return _leagueRatingIds[index];
		}

		public void OnClickShowUserInRating()
		{
			// Does nothing unless the helper confirms that the user's position lies within the
			// selected league's top.
			if (!_leagueRatingType.HasValue || !GlobalEventsHelper.CheckUserInRatingTopPosition(_leagueRatingType.Value,
					AppModel.Ratings.GlobalMissionRatingPosition))
			{
				return;
			}

			// Switches back to the user's league and marks the context dirty so the list is
			// rebuilt, then points SelectedIndex at the user's position.
			LeagueDropDown.SetIndex(_userLeagueIdInList);
			MarkAsDirty();

			SelectedIndex.Set(AppModel.Ratings.GlobalMissionRatingPosition);
		}

		public void OnClickShowTop()
		{
			// With an empty list there is no first row to jump to.
			if (RatingList.Count == 0)
			{
				return;
			}

			SelectedIndex.Set(0);
			MarkAsDirty();
		}
	}
}
