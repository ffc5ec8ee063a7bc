/*
 * Drives the PvP quest ratings view by showing the all-time rating top of the league picked in a
 * drop-down, next to the user's own league and place. Initialize stores the user's league and the
 * rating ids from the first PvP completion, and Subscribe relies on them to select the user's
 * league, start a prize request and reset the league tracker. Refresh works in two passes: a
 * changed drop-down index only sends a top request, and that request's success marks the context
 * dirty, so the next pass fills the list.
 */
using System;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Ratings.PvP;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.Ratings;

namespace Assets.ViewModel.Base.Forms.PVPQuest
{
	public class PvpQuestRatingsContext : RefreshableContext
	{
		public readonly StringProperty LeagueName = new StringProperty();
		public readonly StringProperty PlaceInRating = new StringProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();
		public readonly Collection<RatingItemContext> RatingList = new Collection<RatingItemContext>();
		public readonly DropDownContext LeagueDropDown = new DropDownContext();
		public readonly IntProperty SelectedIndex = new IntProperty();

		/// <summary>
		/// Rating types for this quest prototype, indexed in step with the drop-down entries; it
		/// stays null when Initialize finds no usable PvP completion.
		/// </summary>
		private RatingType[] _leagueRatingIds;
		private RatingType? _leagueRatingType;
		/// <summary>
		/// Passed to GetRatingList as its starting index; Subscribe resets it to 0.
		/// </summary>
		private int _customIndexInList;
		private int _userLeagueIdInList;
		private int _userLeagueOriginalId;
		private int _questPrototypeId;
		/// <summary>
		/// True while the prize request runs; Refresh does nothing until that request's success
		/// handler clears it.
		/// </summary>
		private bool _loadingInProgress;
		/// <summary>
		/// Drop-down index whose top was last requested; -1 means none yet, so any valid index
		/// differs from it and triggers a request.
		/// </summary>
		private int _currentLeagueIndex;

		protected override void Initialize(UserReadContext user)
		{
			var questState = user.GlobalEvents.PvP;
			// Without a usable completion every field keeps its default, so GetSelectedRatingType
			// later returns null and Subscribe stops early.
			if (questState == null || questState.Completions == null || !questState.Completions.Any() || questState.Completions[0].PvP == null)
				return;
			_questPrototypeId = questState.PrototypeId;
			var pvpCompletion = user.GlobalEvents.PvP.Completions[0].PvP;
			_userLeagueOriginalId = pvpCompletion.UserLeague;	
            _userLeagueIdInList = GlobalEventsHelper.GetPvpLeagueIdInList(pvpCompletion.UserLeague);
			
            _leagueRatingIds = AppModel.Ratings.GetPvpRatingIds(questState.PrototypeId);
			LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, 0, true);		
		}

		protected override void OnEnabled()
		{
			LeagueDropDown.OnItemSelected += MarkAsDirty;			
		}

		protected override void OnDisabled()
		{
			LeagueDropDown.OnItemSelected -= MarkAsDirty;		
		}

		protected override void Subscribe(UserReadContext user)
		{		
			if (user.GlobalEvents.PvP == null)
				return;			
			// Starts on the user's own league rather than the first entry set by Initialize.
			LeagueDropDown.SetIndex(_userLeagueIdInList);
			_leagueRatingType = GetSelectedRatingType();
			// Without a rating type for that index, nothing is subscribed and no prize request is
			// sent.
			if (_leagueRatingType == null)
				return;
			UpdateRatingsPrizes();
			_customIndexInList = 0;
			_currentLeagueIndex = -1;
            Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.PvP);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_loadingInProgress)
				return;
			if (LeagueDropDown.Index != _currentLeagueIndex)
			{
				// Stored before the request, so later passes with the same index go on to fill the
				// list instead of requesting again.
				_currentLeagueIndex = LeagueDropDown.Index;
				UpdateRatingsTop();
				return;
			}
			// Shows the user's own league name, whatever league the drop-down shows.
			LeagueName.Set(GlobalEventsHelper.GetPvpLeagueName(_userLeagueOriginalId));
			PlaceInRating.Set(PvpQuestHelper.GetUserPlaceInRating());
			
			var ratingTop = GetSelectedLeagueRating();
			if (ratingTop == null || _leagueRatingType == null)
				return;
			RatingList.Set(GlobalEventsHelper.GetRatingList(ratingTop, _customIndexInList, _leagueRatingType.Value));
		}

		private void UpdateRatingsPrizes()
		{
			new GetRatingsPrizesCmd(_leagueRatingIds)
				.IfStarting(cmd => _loadingInProgress = true)
				.IfOk(cmd => { _loadingInProgress = false; MarkAsDirty(); })
				.Execute();
		}

		private void UpdateRatingsTop()
		{
			var ratingType = AppModel.Ratings.GetGlobalMissionRatingId(_questPrototypeId, LeagueDropDown.Index);
			new GetPvPRatingCmd(LeagueDropDown.Index, GlobalEventsHelper.GetLeagueTopUsersAmount(ratingType), _questPrototypeId)
				.IfStarting(cmd => IsLoading.Set(true))
				.IfOk(cmd => { MarkAsDirty(); IsLoading.Set(false); })
				.Execute();
		}

		private RatingTop GetSelectedLeagueRating()
		{
			// Also updates the cached rating type that OnClickShowUserInRating checks.
			_leagueRatingType = GetSelectedRatingType();
			return _leagueRatingType == null ? null : AppModel.Ratings[RatingPeriod.AllTime, _leagueRatingType.Value];
		}

		private RatingType? GetSelectedRatingType()
		{
			if (_leagueRatingIds == null)
				return null;			
			var index = LeagueDropDown.Index;
			// Example: with three rating ids, index 3 gives null, and so does -1.
			return index < 0 || index >= _leagueRatingIds.Length ? null : (RatingType?)_leagueRatingIds[index];
		}

		public void OnClickShowUserInRating()
		{
			// Acts only when the user's position counts as a top position for the current rating
			// type.
			if (_leagueRatingType == null || !GlobalEventsHelper.IsPvpQuestTopPosition(_leagueRatingType.Value))
				return;
			LeagueDropDown.SetIndex(_userLeagueIdInList);
			SelectedIndex.Set(AppModel.Ratings.PvpRatingPosition);
			MarkAsDirty();
		}

		public void OnClickShowTop()
		{
			if (RatingList.Count == 0) 
				return;
			SelectedIndex.Set(0);
			MarkAsDirty();
		}
	}
}
