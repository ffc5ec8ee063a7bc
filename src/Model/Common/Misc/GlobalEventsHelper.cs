/*
 * Turns the user's global event state (global mission, treasure box, gift discount, PvP quest,
 * discounts, alliance missions) into values for forms: localized texts, progress fractions,
 * remaining times, league names and rating rows. Most methods read a UserReadContext, a Quest or a
 * QuestCompletionGlobalMission and return a derived value without changing it. Rating positions
 * come from the global AppModel.Ratings, and the rating checks also open a message box through
 * AppViewModel.Dialogs when they fail. Remaining times are measured against
 * user.Normalization.Time, not the device clock. The static LeaguesNames array is the only state
 * the class holds.
 */
using Assets.Dependencies.Utility;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.GlobalMission;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Base.Popups;
namespace Assets.Model.Common.Misc
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using Assets.Model.Common.Localization;
	using Assets.Model.Gameplay;
	using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
	using Assets.Model.Gameplay.Alliances.Data;
	using Assets.Model.Gameplay.Quests.Completions;
	using Assets.Model.Gameplay.Quests.Data;
	using Assets.Model.Gameplay.Ratings;
	using Assets.ViewModel;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Controls;
	using Assets.ViewModel.Forms.GlobalMission;
	using Assets.ViewModel.Forms.Ratings;
	using Assets.ViewModel.Popups;

	public static class GlobalEventsHelper
	{
		/// <summary>
		/// Ordered from the sixth league up to the first, so index 0 is the sixth league; both
		/// league lookups fall back to index 0 for ids out of range.
		/// </summary>
		public static string[] LeaguesNames = new string[] { "forms-GlobalMission-sixLeague", "forms-GlobalMission-fifthLeague", "forms-GlobalMission-fourthLeague", "forms-GlobalMission-thirdLeague", "forms-GlobalMission-secondLeague", "forms-GlobalMission-firstLeague" };

		/// <summary>
		/// Empty when there is no global mission; otherwise the icon comes from the quest found by
		/// the mission's QuestId, and a null quest also gives empty.
		/// </summary>
		public static string GetGlobalMissionBonusIcon(UserReadContext user)
		{
			if (user.GlobalEvents.GlobalMission == null)
			{
				return string.Empty;
			}

			var quest = user.Quests[user.GlobalEvents.GlobalMission.QuestId];

			return quest == null
				? string.Empty
				: quest.GlobalMissionBonusIconUrl;
		}

		/// <summary>
		/// A null state gives empty; otherwise the description is read from the quest looked up by
		/// the state's QuestId.
		/// </summary>
		public static string GetBonusDescription(UserReadContext user, QuestState questState)
		{
			if (questState == null)
			{
				return string.Empty;
			}

			var quest = user.Quests[questState.QuestId];
			return quest == null ? string.Empty : (string)quest.GlobalMissionBonusDescription;
		}

		/// <summary>
		/// Needs both the mission and its completions list; the list may still be empty, which
		/// GetGlobalMissionUserContribution checks on its own.
		/// </summary>
		public static bool CheckIfGlobalStateCanBeShown(UserReadContext user)
		{
			return
				user.GlobalEvents.GlobalMission != null &&
				user.GlobalEvents.GlobalMission.Completions != null;
		}

		/// <summary>
		/// True if either event exists, matching the two sources GetTreasureBoxOrGiftDiscountTime
		/// reads.
		/// </summary>
		public static bool CheckIfTreasureBoxCanBeShown(UserReadContext user)
		{
			return user.GlobalEvents.Treasure != null || user.GlobalEvents.GiftDiscount != null;
		}

		public static string GetDescriptionText(Quest mission, GlobalMissionStateId state)
		{
			switch (state)
			{
				case GlobalMissionStateId.InProgress:
					return mission.IntroText;
				
				case GlobalMissionStateId.Won:
					return mission.OutroText;
				
				case GlobalMissionStateId.Lost:
					return mission.OutroText2;
				
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Drop-down positions start at 0 and rating ids at 1, so position 0 maps to id 1.
		/// </summary>
		public static int ConvertDropDownIndexIntoRatingId(int val)
		{
			return val + 1;
		}

		/// <summary>
		/// While the mission runs, the title is the timer label; won and lost show result titles.
		/// </summary>
		public static string GetTitleText(GlobalMissionStateId state)
		{
			switch (state)
			{
				case GlobalMissionStateId.InProgress:
					return Localizer.Instance.Localize("forms-GlobalMission-TimerText-EndedAfter");
				
				case GlobalMissionStateId.Won:
					return Localizer.Instance.Localize("forms-GlobalMission-missionCompletedTitle");
				
				case GlobalMissionStateId.Lost:
					return Localizer.Instance.Localize("forms-GlobalMission-missionFailedTitle");
				
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Unlike the other readers, this one also guards a null GlobalEvents and an empty
		/// completions list, returning null rather than throwing; only the first completion is
		/// read.
		/// </summary>
		public static long? GetGlobalMissionUserContribution(UserReadContext user)
		{
			if (user.GlobalEvents == null ||
				user.GlobalEvents.GlobalMission == null ||
				user.GlobalEvents.GlobalMission.Completions == null ||
				user.GlobalEvents.GlobalMission.Completions.Count == 0)
			{
				return null;
			}

			return user.GlobalEvents.GlobalMission.Completions[0].GlobalMission.BonusUserCurrent;
		}

		public static string GetTotalCollectedBonusText(QuestCompletionGlobalMission completion)
		{
			// The float cast forces floating division, then the share is scaled to percent and
			// rounded to two places: 250 of 1000 gives 25. With a zero requirement the division
			// yields infinity or NaN instead of throwing.
			var progressValue = Math.Round((float)completion.BonusTotalCurrent / completion.BonusTotalRequired * 100, 2);

			return string.Format(
				Localizer.Instance.Localize("forms-GlobalMission-totalCollectedBonus"), 
				completion.BonusTotalCurrent, 
				completion.BonusTotalRequired, 
				progressValue);
		}

		public static string GetPlayerBonusContributionText(QuestCompletionGlobalMission completion, Quest quest)
		{
			return string.Format("{0} {1}", completion.BonusUserCurrent, quest.GlobalMissionBonusName);
		}

		/// <summary>
		/// Caps the fraction at 1 so an overfilled goal shows a full bar: 1500 of 1000 gives 1, 250
		/// of 1000 gives 0.25.
		/// </summary>
		public static float GetCollectionProgressvalue(QuestCompletionGlobalMission completion)
		{
			var progressValue = (float)completion.BonusTotalCurrent / completion.BonusTotalRequired;
			return progressValue > 1 ? 1 : progressValue;
		}

		public static TimeSpan? GetMissionTime(UserReadContext user)
		{
			if (user.GlobalEvents.GlobalMission == null)
			{
				return null;
			}

			var deadline = user.GlobalEvents.GlobalMission.TimeDeadline;

			// The difference is negative once the deadline has passed; a missing deadline gives
			// null.
			return deadline != null ? (TimeSpan?)(deadline.Value - user.Normalization.Time) : null;
		}

		public static TimeSpan? GetTreasureBoxOrGiftDiscountTime(UserReadContext user)
		{
			if (user.GlobalEvents.Treasure == null && user.GlobalEvents.GiftDiscount == null)
			{
				return null;
			}

			var deadline = (DateTime?)null;
			// When both events exist, the treasure deadline wins over the gift discount one.
			if (user.GlobalEvents.Treasure != null)
			{
				deadline = user.GlobalEvents.Treasure.TimeDeadline;
			}
			else if (user.GlobalEvents.GiftDiscount != null)
			{
				deadline = user.GlobalEvents.GiftDiscount.TimeDeadline;
			}

			return deadline != null ? (TimeSpan?)(deadline.Value - user.Normalization.Time) : null;
		}
		
		public static int? GetLeagueIndex(QuestCompletionGlobalMission completion)
		{
			return completion.UserLeague;
		}
		
		/// <summary>
		/// True only for a mission the user has not started yet.
		/// </summary>
		public static bool CheckIfGlobalMissionIsNew(UserReadContext user)
		{
			return user.GlobalEvents.GlobalMission != null &&
			       user.GlobalEvents.GlobalMission.StateId == QuestStateId.New;
		}
		
		public static bool CheckIfPvpQuestIsNew(UserReadContext user)
		{
			return user.GlobalEvents.PvP != null && user.GlobalEvents.PvP.StateId == QuestStateId.New;
		}
		
		public static string GetFirstButtonText(GlobalMissionContext.Tab tab)
		{
			var locKey = string.Empty;
			// Any tab other than the two listed passes an empty key to Localize.
			switch (tab)
			{
				case GlobalMissionContext.Tab.PersonalInfo:
					locKey = "forms-GlobalMission-descriptionButton";
					break;
				case GlobalMissionContext.Tab.Ratings:
					locKey = "forms-GlobalMission-ratingsTab-showMeInRating";
					break;
			}

			return Localizer.Instance.Localize(locKey);
		}
		
		public static string GetSecondButtonText(GlobalMissionContext.Tab tab)
		{
			var locKey = string.Empty;
			switch (tab)
			{
				case GlobalMissionContext.Tab.PersonalInfo:
					locKey = "forms-GlobalMission-radarButton";
					break;
				case GlobalMissionContext.Tab.Ratings:
					locKey = "forms-GlobalMission-ratingsTab-showTopUsersInRating";
					break;
			}

			return Localizer.Instance.Localize(locKey);
		}
		
		/// <summary>
		/// New shows the start label; Completed shows claim when won and close when lost; every
		/// other combination passes an empty key.
		/// </summary>
		public static string GetStartMissionButtonText(QuestStateId stateId, GlobalMissionStateId missionState)
		{
			var locKey = string.Empty;
			switch (stateId)
			{
				case QuestStateId.New:
					locKey = "forms-GlobalMission-startGlobalMissionButton";
					break;
				case QuestStateId.Completed:
					switch (missionState)
					{
						case GlobalMissionStateId.Won:
							locKey = "forms-questInfo-claimReward";
							break;
						case GlobalMissionStateId.Lost:
							locKey = "forms-pvpQuest-closeQuest";
							break;
					}
					break;
			}

			return Localizer.Instance.Localize(locKey);
		}

		public static string GetGlobalMissionLeagueName(int leagueId)
		{
			// League ids here start at 1: id 6 gives index 5, the first league, while 0 or 7 fall
			// back to index 0, the sixth league.
			var index = GetGlobalMissionLeagueIdInList(leagueId);
			var leagueName = LeaguesNames[index];

			return Localizer.Instance.Localize(leagueName);
		}
		
		public static string GetPvpLeagueName(int leagueId)
		{
			// PvP league ids are used as indexes as they are: id 5 gives the first league, id 6 or
			// -1 fall back to the sixth.
			var index = GetPvpLeagueIdInList(leagueId);
			var leagueName = LeaguesNames[index];

			return Localizer.Instance.Localize(leagueName);
		}
		
		public static int GetGlobalMissionLeagueIdInList(int leagueId)
		{
			var index = leagueId - 1;

			return index < 0 || index >= LeaguesNames.Count() ? 0 : index;
		}
		
		public static int GetPvpLeagueIdInList(int leagueId)
		{
			return leagueId < 0 || leagueId >= LeaguesNames.Count() ? 0 : leagueId;
		}

		/// <summary>
		/// Splits the bar into equal parts, one per threshold, and fills parts fully until it
		/// reaches the range holding currVal, which it fills in proportion. Example: values [100,
		/// 200, 400], currVal 250 gives 1/3 + 1/3 + (50/200)/3 = 0.75; currVal 400 or more fills
		/// every part and gives 1. Empty input gives 0.
		/// </summary>
		public static double GetRangeProgressValue(IList<long> values, long currVal)
		{
			var count = values.Count;
			var resultProressValue = (double)0;
			if (count == 0)
			{
				return resultProressValue;
			}

			var rangeProgressValue = (float)1 / count;
			// Inserts 0 into the caller's list so the first range starts at zero; the list passed
			// in grows by one on each call.
			values.Insert(0, 0);
			
			// Take(count) leaves out the last threshold, since every range reads its upper bound
			// from values[Index + 1].
			foreach (var item in values.Take(count).Select((value, index) => new { Index = index, Value = value }))
			{
				if (currVal >= item.Value && item.Index != count && currVal < values[item.Index + 1])
				{
					var totalDiff = values[item.Index + 1] - item.Value;
					var currDiff = currVal - item.Value;
					var currentProgres = (double)currDiff / totalDiff;
					resultProressValue += currentProgres * rangeProgressValue;
					break;
				}

				resultProressValue += rangeProgressValue;
			}

			return resultProressValue;
		}

		public static string GetPlaceUserInRating()
		{
			// The stored position starts at 0, so it is shifted by one for display; invariant
			// culture keeps the digits independent of the device culture.
			return (AppModel.Ratings.GlobalMissionRatingPosition + 1).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A null top or item list gives an empty list, not null.
		/// </summary>
		public static List<RatingItemContext> GetRatingList(RatingTop ratingTop, int startIndex, RatingType ratingType)
		{
			var ratingItemContextList = new List<RatingItemContext>();
			
			if (ratingTop == null || ratingTop.Items == null)
			{
				return ratingItemContextList;
			}

			// Ranks by points descending, then drops the first startIndex entries; the re-index
			// after Where restarts at 0, so startIndex is added back to get absolute ranks.
			var orderedItemsList = ratingTop.Items
				.OrderByDescending(r => r.Points)
				.Where((value, index) => index >= startIndex)
				.Select((value, index) => new { Index = index, Value = value });
			
			// Example: startIndex 10 and the first remaining item (Index 0) yields position 11.
			foreach (var ratingItem in orderedItemsList)
			{
				var ratingItemContext = new RatingItemContext();

				// user position +1 (because we starting index from 0)
				var position = startIndex + ratingItem.Index + 1;
				ratingItemContext.Set(ratingItem.Value, position, ratingType);
				ratingItemContextList.Add(ratingItemContext);
			}

			return ratingItemContextList;
		}
		
		/// <summary>
		/// The number of prizes is used as the number of top places; a null prize list gives 0, so
		/// any position counts as out of the top.
		/// </summary>
		public static int GetLeagueTopUsersAmount(RatingType ratingType)
		{
			var userPrizeList = AppModel.Ratings.GetPrizes(ratingType);
			if (userPrizeList == null)
			{
				return 0;
			}

			return userPrizeList.Count;
		}
		
		/// <summary>
		/// Out of the top is tested first: with 10 prizes, position 10 (eleventh place) fails with
		/// that message. A negative position then means the user has not taken part. Each failure
		/// opens a message box before returning false.
		/// </summary>
		public static bool IsGlobalMissionTopPosition(RatingType ratingType)
		{
			var users = GetLeagueTopUsersAmount(ratingType);

			if (AppModel.Ratings.GlobalMissionRatingPosition >= users) 
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"), DialogResult.Ok);
				
				return false;
			}

			if (AppModel.Ratings.GlobalMissionRatingPosition < 0) 
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"), DialogResult.Ok);
				
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Same rules as the global mission check, but read from the PvP rating position.
		/// </summary>
		public static bool IsPvpQuestTopPosition(RatingType ratingType)
		{
			var users = GetLeagueTopUsersAmount(ratingType);

			if (AppModel.Ratings.PvpRatingPosition >= users)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"), 
					DialogResult.Ok);

				return false;
			}

			if (AppModel.Ratings.PvpRatingPosition < 0)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"),
					DialogResult.Ok);

				return false;
			}

			return true;
		}
		
		/// <summary>
		/// A slot is dynamic if it offers more than one bonus or is flagged dynamic, even with a
		/// single bonus.
		/// </summary>
		public static GlobalMissionBonusType GetBonusType(SelectableBonusSlot bonusSlot)
		{
			return (bonusSlot.Bonuses != null && bonusSlot.Bonuses.Count() > 1) || bonusSlot.IsDynamic 
				? GlobalMissionBonusType.Dynamic 
				: GlobalMissionBonusType.Regular;
		}
		
		/// <summary>
		/// For a plain list only the count decides: more than one entry is dynamic, null or one
		/// entry is regular.
		/// </summary>
		public static GlobalMissionBonusType GetBonusType(List<VirtualBonus> virtualBonusList)
		{
			return virtualBonusList != null && virtualBonusList.Count() > 1
				? GlobalMissionBonusType.Dynamic 
				: GlobalMissionBonusType.Regular;
		}
		
		/// <summary>
		/// Example: diff 50 gives "+50 " followed by the bonus name inside the bracketed markup
		/// shown.
		/// </summary>
		public static string GetBonusDiffToNearestReward(long diff, string bonusName)
		{
			return string.Format("+{0} [D6BE92]{1}[-]", diff, bonusName);
		}
		
		public static List<GlobalMissionTrophyItemContext.CurrentBonusParams> GetCurrentBonusesList(
			UserReadContext user,
			QuestState questState,
			List<SelectableBonusSlot> selectableBonus,
			QuestCompletionGlobalMission completion)
		{
			// A null result from GetCurrentBonus is passed on as null; otherwise each bonus slot
			// is paired with the completion's state.
			var bonuses = user.GlobalEvents.GetCurrentBonus(selectableBonus, questState);
			if (bonuses == null)
			{
				return null;
			}

			return bonuses.Select(b => new GlobalMissionTrophyItemContext.CurrentBonusParams
			{
				GlobalMissionState = completion.State,
				BonusSlot = b
			})
			.ToList();
		}
		
		public static List<GlobalMissionTrophyItemContext.VirtualBonusParams> GetVirtualBonusesList(
			UserReadContext user,
			QuestState questState,
			List<SelectableBonusSlot> selectableBonus,
			Quest quest)
		{
			// A null result is passed on as null; otherwise each virtual bonus list is paired with
			// the mission quest.
			var bonuses = user.GlobalEvents.GetVirtualBonuses(selectableBonus, questState);
			if (bonuses == null)
			{
				return null;
			}

			return bonuses.Select(b => new GlobalMissionTrophyItemContext.VirtualBonusParams
			{
				VirtualBonusList = b,
				GlobalMission = quest
			})
			.ToList();
		}
		
		/// <summary>
		/// Both out collections are always created, so a null input leaves two empty ones.
		/// </summary>
		public static void DivideBonusesListInHalf(
			List<GlobalMissionTrophyItemContext.CurrentBonusParams> bonuses,
			out Collection<GlobalMissionTrophyItemContext> firstPart,
			out Collection<GlobalMissionTrophyItemContext> secondPart)
		{
			firstPart = new Collection<GlobalMissionTrophyItemContext>();
			secondPart = new Collection<GlobalMissionTrophyItemContext>();

			if (bonuses == null)
			{
				return;
			}

			var count = bonuses.Count();
			// The first part takes floor(n/2) items and the second the rest: 5 bonuses split 2 and
			// 3.
			var halfOfBonusesCount = Math.Floor((float)count / 2);
			CollectionUtils.Set(firstPart, bonuses.Where((x, i) => i < halfOfBonusesCount));
			CollectionUtils.Set(secondPart, bonuses.Where((x, i) => i >= halfOfBonusesCount));
		}
		
		/// <summary>
		/// Same split rule as the overload for current bonuses: 7 items split 3 and 4.
		/// </summary>
		public static void DivideBonusesListInHalf(
			List<GlobalMissionTrophyItemContext.VirtualBonusParams> bonuses,
			out Collection<GlobalMissionTrophyItemContext> firstPart,
			out Collection<GlobalMissionTrophyItemContext> secondPart)
		{
			firstPart = new Collection<GlobalMissionTrophyItemContext>();
			secondPart = new Collection<GlobalMissionTrophyItemContext>();

			if (bonuses == null)
			{
				return;
			}

			var count = bonuses.Count();
			var halfOfBonusesCount = Math.Floor((float)count / 2);
			CollectionUtils.Set(firstPart, bonuses.Where((x, i) => i < halfOfBonusesCount));
			CollectionUtils.Set(secondPart, bonuses.Where((x, i) => i >= halfOfBonusesCount));
		}
		
		public static int? GetTroopsGroupKindId(IList<TrophyItemContext> trophyList)
		{
			// Only the first trophy's troop kind is read, on the premise that a group shares one
			// kind; an empty list or missing kind gives null.
			return (trophyList != null && trophyList.Any() && trophyList[0].TroopKindId != null) 
				? (int?)(int)trophyList[0].TroopKindId 
				: null;
		}
		
		public static bool GetTroopsGroupFrameVisibility(IEnumerable<TrophyItemContext> trophyList)
		{
			// The group frame is shown only when more than one trophy is listed.
			return trophyList != null && trophyList.Count() > 1;
		}
		
		public static bool CheckIfBonusCanBeSelected(GlobalMissionStateId stateId, GlobalMissionBonusType bonusType)
		{
			// The player may pick a bonus only after the mission is won and only from a dynamic
			// slot.
			return stateId == GlobalMissionStateId.Won && bonusType == GlobalMissionBonusType.Dynamic;
		}
		
		public enum GlobalMissionBonusType
		{
			/// <summary>
			/// TypeSingleBonus below shares this value, so it compares equal to Regular.
			/// </summary>
			Regular,
			Dynamic,
			/// <summary>
			/// A slot with one bonus, chosen without asking.
			/// </summary>
			TypeSingleBonus = Regular,
		}

		/// <summary>
		/// The kinds of global event in the event list; the numbers are this build's choice (no
		/// copy holds them).
		/// </summary>
		public enum EventType
		{
			Tournament = 0,
			Discount = 1,
			AllianceMission = 2,
			PersonalEvent = 3,
		}
		
		public enum GlobalMissionBonusExistanceType
		{
			Current,
			Virtual,
		}

        /// <summary>
        /// The out-of-top test reads AppModel.Ratings.GlobalMissionRatingPosition, while the
        /// participation test uses the positionInRating argument; each failure opens a message box
        /// first.
        /// </summary>
        public static bool CheckUserInRatingTopPosition(RatingType ratingType, int positionInRating)
        {
            var leagueTopUsersAmount = GetLeagueTopUsersAmount(ratingType);
            if (AppModel.Ratings.GlobalMissionRatingPosition >= leagueTopUsersAmount)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"),
                    DialogResult.Ok);
                return false;
            }

            if (positionInRating >= 0)
            {
                return true;
            }

            AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"),
                    DialogResult.Ok);
            return false;
        }

        public static string GetTotalCollectedBonusPercentText(QuestCompletionGlobalMission completion)
        {
            // Same percentage as GetTotalCollectedBonusText, but the format receives only the
            // percent.
            double percent = Math.Round(((float)completion.BonusTotalCurrent / completion.BonusTotalRequired * 100), 2);
            return string.Format(Localizer.Instance.Localize("forms-GlobalMission-totalCollectedBonusPercent"), percent);
        }

        //GlobalMission
        public static string GetUserPlaceInRatingString(int placeInRating)
        {
            // Turns a position counted from 0 into a place counted from 1: 0 becomes "1".
            return (placeInRating + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Where a discount event stands in time: announced before its start, running until it
        /// expires, finished after.
        /// </summary>
        public enum DisacountEventState
        {
            Teaser,
            ActiveDiscount,
            Finished,
        }

        public static DisacountEventState GetDiscountEventState(UserReadContext user, Discount discount)
        {
            // Before StartTime it is a teaser; from StartTime until ExpirationTime it is active;
            // at or after ExpirationTime it is finished.
            var now = user.Normalization.Time;
            if (now < discount.StartTime)
                return DisacountEventState.Teaser;
            return now < discount.ExpirationTime ? DisacountEventState.ActiveDiscount : DisacountEventState.Finished;
        }

        public static string GetAllianceMissionStateText(AllianceMissionState state)
        {
            // States other than in progress and completed give an empty string.
            switch (state)
            {
                case AllianceMissionState.InProgress:
                    return Localizer.Instance.Localize("forms-allianceMissionForm-missionIsCompleting");
                case AllianceMissionState.Completed:
                    return Localizer.Instance.Localize("forms-allianceMissionForm-missionCompleted");
                default:
                    return string.Empty;
            }
        }
	}
}
