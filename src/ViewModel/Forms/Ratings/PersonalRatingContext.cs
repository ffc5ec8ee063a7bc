/*
 * Drives a paged personal leaderboard. Two drop-downs choose the rating type and period, and
 * scrolling fetches further pages of up to 50 entries with GetRatingTopCmd. Entries are appended
 * in descending point order with running places kept in _place, while _lastIdValue and _moveStep
 * carry the paging cursor between requests. Changing either drop-down clears the list and the
 * cursor through ResetFlags and loads again from the top. The owner calls Set to fill the
 * drop-downs; OnEnabled and OnDisabled attach and detach the handlers.
 */
using System;
using System.Linq;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model;
using Assets.Model.Gameplay.Ratings;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.Ratings
{
	public class PersonalRatingContext : SimpleContext
	{
		public readonly DropDownContext RatingTypeDropDownItems = new DropDownContext();
		public readonly DropDownContext RatingPeriodDropDownItems = new DropDownContext();
		public readonly Collection<RatingItemContext> RatingItems = new Collection<RatingItemContext>(); 
		public readonly IntProperty LastScrollPosition = new IntProperty();
		public readonly IntProperty SelectedIndex = new IntProperty();
		public readonly BoolProperty NoRatingsMessage = new BoolProperty();
		public readonly BoolProperty ShowOverlay = new BoolProperty();
		/// <summary>
		/// Page size sent with each request, and also the scroll position at or beyond which
		/// LoadRatings fetches another page.
		/// </summary>
		private const int RatingsCount = 50;
		private RatingType _ratingType = RatingType.UserAttacker;
		private RatingPeriod _period;
		/// <summary>
		/// _place is the 1-based place given to the next appended entry, _moveStep is 0 for the
		/// first page and 1 after it, and _lastIdValue holds the EntityId of the last appended
		/// entry, sent as the cursor.
		/// </summary>
		private int _place = 1;
		private int _moveStep;
		private long _lastIdValue;
		/// <summary>
		/// Item count after the previous page, used to select a row near the old end once the next
		/// page arrives.
		/// </summary>
		private int _oldCollectionCount;

		public void Set()
        {
			const string ratingPeriodAllTime = "controls-ratings-allTimePeriod";
			const string ratingPeriodLastWeek = "controls-ratings-lastWeekPeriod";
			const string ratingPeriodThisWeek = "controls-ratings-thisWeekPeriod";
			const string ratingTypeAttackPoints = "controls-ratings-attackRatingDropDownItem";
			const string ratingTypeDefensePoints = "controls-ratings-defenseRatingDropDownItem";
			const string ratingTypeLootPoints = "controls-ratings-robberyRatingDropDownItem";
            const string ratingTypeWinRaidsPoints = "controls-ratings-raidsRatingDropDownItem";

            // The order of these keys must match the index cases in OnRatingPeriodClick, as
            // ratingTypeNames must match OnRatingTypeClick.
            var ratingPeriod = new[]
            {
                ratingPeriodAllTime,
                ratingPeriodLastWeek,
                ratingPeriodThisWeek
            };

            var ratingTypeNames = new[]
            {
                ratingTypeAttackPoints,
                ratingTypeDefensePoints,
                ratingTypeLootPoints,
                ratingTypeWinRaidsPoints,
            };

			RatingTypeDropDownItems.Set(ratingTypeNames);
			RatingPeriodDropDownItems.Set(ratingPeriod);
		}

        protected override void OnEnabled()
        {
            RatingItems.Set(null);
            RatingTypeDropDownItems.OnItemSelected += OnRatingTypeClick;
            RatingPeriodDropDownItems.OnItemSelected += OnRatingPeriodClick;
            LastScrollPosition.OnChange += LoadRatings;

            _period = RatingPeriod.AllTime;
            _ratingType = RatingType.UserAttacker;
        }

        protected override void OnDisabled()
        {
            RatingTypeDropDownItems.OnItemSelected -= OnRatingTypeClick;
            RatingPeriodDropDownItems.OnItemSelected -= OnRatingPeriodClick;
            LastScrollPosition.OnChange -= LoadRatings;
            // The position is reset after LoadRatings is unsubscribed, so this change does not
            // start a load.
            LastScrollPosition.Set(0);
            ResetFlags();
        }

		public void LoadRatings()
        {
            // Loads only for the first page (position 0) or once the position reaches 50 or more;
            // positions 1 to 49 do nothing.
            if (LastScrollPosition.Value >= RatingsCount ||
                LastScrollPosition.Value == 0)
            {
                var task = new GetRatingTopCmd(_ratingType,
                                                  _period,
                                                  _lastIdValue,
                                                  0,
                                                  _moveStep,
                                                  RatingsCount)
                .IfOk(cmd =>
                {
                    var ratingCmd = (GetRatingTopCmd)cmd;
                    if (ratingCmd != null &&
                        ratingCmd.Response.Dto.TopItems != null)
                    {
                        RatingItems.AddRange(
                            ratingCmd.Response.Dto.TopItems.OrderByDescending(r => r.Points)
                            .Select(i =>
                            {
                                // Select runs lazily while AddRange enumerates, so _lastIdValue
                                // and _place advance per item in sorted order; after the page,
                                // _lastIdValue is the id of its last entry.
                                _lastIdValue = i.EntityId;
                                var context = new RatingItemContext();

                                context.Set(i, _place,
                                            true, null);
                                // Prizes appear only for the weekly periods and only for entries
                                // with positive points.
                                if (_period != RatingPeriod.AllTime && i.Points > 0)
                                    context.SetPrize(_place);
                                ++_place;

                                return context;
                            }));
                    }
                    _moveStep = 1;
                    NoRatingsMessage.Set(RatingItems.Count == 0);
                    // After a later page adds rows, selects the row two before the old end (old
                    // count 50 gives index 48); skipped for the first page and when no rows were
                    // added.
                    if (_oldCollectionCount != 0)
                    {
                        if (RatingItems.Count != _oldCollectionCount)
                            SelectedIndex.Set(_oldCollectionCount - 2);
                    }
                    _oldCollectionCount = RatingItems.Count;
                    ShowOverlay.Set(false);
                })
                .IfStarting(s => ShowOverlay.Set(true))
                .IfError(e => ShowOverlay.Set(false));

                task.Execute();
            }
        }

		public void OnRatingTypeClick()
		{
		    // Indices follow the order of ratingTypeNames in Set; any other index keeps the
		    // previous type.
		    switch (RatingTypeDropDownItems.Index)
		    {
				case 0:
					_ratingType = RatingType.UserAttacker;
					break;
				case 1:
					_ratingType = RatingType.UserDefender;
					break;
				case 2:
                    _ratingType = RatingType.UserRobber;
		            break;
				case 3:
					_ratingType = RatingType.UserRaids;
					break;
            }

            RatingItems.Set(null);
            ResetFlags();

            // Setting a nonzero position back to 0 raises OnChange, which calls LoadRatings; when
            // it is already 0 there is no change event, so the load is called directly.
            if (LastScrollPosition.Value != 0)
                LastScrollPosition.Set(0);
            else
                LoadRatings();
		}

        public void OnRatingPeriodClick()
		{
            switch (RatingPeriodDropDownItems.Index)
		    {
                case 0:
                    _period = RatingPeriod.AllTime;
                    break;
                case 1:
                    _period = RatingPeriod.LastWeek;
                    break;
                case 2:
                    _period = RatingPeriod.ThisWeek;
                    break;
            }

            RatingItems.Set(null);
            ResetFlags();

            if (LastScrollPosition.Value != 0)
                LastScrollPosition.Set(0);
            else
                LoadRatings();
		}

	    public void ShowMyRating()
	    {
			AppViewModel.Forms.Open(FormType.OwnRatingForm, new OwnRatingContext.State
			{
			    UserId = AppModel.UserId
			});
	    }

        public void ShowTop()
        {
            SelectedIndex.Set(0);
            SelectedIndex.Set(1); //hack: this code force first element scroll to header
        }

		private void ResetFlags()
        {
            // Returns the paging state to the first page: place 1, cursor 0, step 0 and no
            // previous count.
            _oldCollectionCount = 0;
			SelectedIndex.Set(0);
			_place = 1;
			_lastIdValue = 0;
			_moveStep = 0;
        }
	}
}
