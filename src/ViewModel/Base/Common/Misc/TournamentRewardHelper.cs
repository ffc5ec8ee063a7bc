/*
 * Turns tournament bonus scales into reward data for the tournament forms. GetTournamentReward
 * reshapes a scale's point-keyed prize lists into optional items made of point steps.
 * GetCurrentRewardItem, CheckRewardExistance and GetTrophyStepsParams then compare collected
 * points against those step thresholds. GetTournamentTrophyParams and GetTournamentBonusScale both
 * scale each bonus scale by a coefficient and, for completed quests, drop scales whose reward was
 * not earned. The remaining methods localize captions and step text, or gather prizes by selected
 * bonus id.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;

namespace Assets.ViewModel.Base.Common.Misc
{
	public static class TournamentRewardHelper
	{
		public static string GetCaption(TournamentRewardContext.Tab tab)
		{
			var result = string.Empty;
			switch (tab)
			{
				case TournamentRewardContext.Tab.PersonalContribution:
					result = "form-globalEvent-personalReward-caption";
					break;
				case TournamentRewardContext.Tab.AllianceContribution:
					result = "form-globalEvent-allianceReward-caption";
					break;
			}
			// Tabs other than the two handled give an empty string, which is returned without a
			// localization lookup.
			return (result != string.Empty) ? Localizer.Instance.Localize(result) : result;
		}

		public static string GetDescription(TournamentRewardContext.Tab tab)
		{
			var result = string.Empty;
			switch (tab)
			{
				case TournamentRewardContext.Tab.PersonalContribution:
					result = "form-tournament-personalReward-description";
					break;
				case TournamentRewardContext.Tab.AllianceContribution:
					result = "form-tournament-allianceReward-description";
					break;
			}
			return (result != string.Empty) ? Localizer.Instance.Localize(result) : result;
		}

		private static TournamentReward GetTournamentReward(BonusScale bonusScale)
		{
			if (bonusScale == null || bonusScale.Values == null) return null;
			TournamentReward tournamentReward = new TournamentReward
			{
				OptionalItems = new List<TournamentReward.Item>()
			};


			// Each entry maps a point threshold to a list of optional prizes, and the i-th prize
			// becomes a step of the i-th item. For example, {100: [A, B], 200: [C, D]} gives item
			// 0 = (100, A), (200, C) and item 1 = (100, B), (200, D).
			foreach (var bonus in bonusScale.Items)
			{
				var didgitRewards = bonus.Value;
				for (var i = 0; i < didgitRewards.Count; i++)
				{
					var tournamentRewards = tournamentReward.OptionalItems;

					List<TournamentReward.Item.Step> steps;
					
					// Because i rises from zero, a missing item always has index i equal to the
					// current count, so the new item lands at position i. An entry with more
					// prizes than earlier entries starts new items whose first step is at that
					// entry's threshold.
					if (i < tournamentRewards.Count)
					{
						steps = tournamentRewards[i].Steps;
					}
					else
					{
						steps = new List<TournamentReward.Item.Step>();
						(tournamentReward.OptionalItems as List<TournamentReward.Item>).Add(new TournamentReward.Item()
						{
							Steps = steps
						});
					}

					steps.Add(new TournamentReward.Item.Step()
					{
						Points = bonus.Key,
						Reward = didgitRewards[i],
					});
				}
			}

			return tournamentReward;
		}

		/// <summary>
		/// Finds the first step whose threshold is above the points while the previous threshold
		/// has been reached. The bonus is the previous step's prize, which is already earned, and
		/// stepIndex is the step being worked towards. With thresholds 100, 200 and 300: 150 points
		/// gives the step 0 prize and index 1; 50 points gives null and index 0; 300 points gives
		/// the step 2 prize and index 2. With no steps the result is null and 0.
		/// </summary>
		public static void GetCurrentRewardItem(TournamentReward.Item tournamentRewardItem, long currectCollectedPoints, out UserPrize bonus, out int stepIndex)
		{
			bonus = null;
			stepIndex = 0;
			if (tournamentRewardItem == null || tournamentRewardItem.Steps == null) return;
			for (var i = 0; i < tournamentRewardItem.Steps.Count; i++)
			{
				var currentStep = tournamentRewardItem.Steps[i];
				var prevousStep = (i == 0) ? null : tournamentRewardItem.Steps[i - 1];

				if (currectCollectedPoints < currentStep.Points && (prevousStep == null || currectCollectedPoints >= prevousStep.Points))
				{
					bonus = ((prevousStep != null) ? prevousStep.Reward : null);
					stepIndex = i;
					return;
				}
				// Reached only when no earlier step returned, meaning the points are at or above
				// the last threshold, so the last prize counts as earned.
				if (i == tournamentRewardItem.Steps.Count - 1 && currectCollectedPoints >= currentStep.Points)
				{
					bonus = currentStep.Reward;
					stepIndex = i;
				}
			}
		}

		public static bool CheckRewardExistance(UserReadContext user, Quest quest, QuestState questState, int userCollectedPoints)
		{
			// Only the tournament of the first completion is read.
			if (quest == null || questState == null || questState.Completions == null || questState.Completions[0].Tournament == null)
				return false;
			var tournament = questState.Completions[0].Tournament;
			if (quest.TournamentUserPointsBonuses != null)
			{
				foreach (var bonusScale in quest.TournamentUserPointsBonuses)
				{
					// User scales are checked against the points passed in, and alliance scales
					// against the tournament's AllianceOverallPoints. A non-null GetPrev result
					// counts as an earned reward.
					if (bonusScale.GetPrev(userCollectedPoints) != null) return true;
				}
			}
			var allianceBonusScales = TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
			if (allianceBonusScales == null) return false;
			foreach (var bonusScale in allianceBonusScales)
			{
				if (bonusScale.GetPrev(tournament.AllianceOverallPoints) != null) return true;
			}
			return false;
		}

		private static bool CheckRewardExistance(TournamentReward tournamentReward, long currectCollectedPoints)
		{
			if (tournamentReward == null || tournamentReward.OptionalItems == null || tournamentReward.OptionalItems.Count == 0)
				return false;
			// Only the first optional item is checked, so a reward counts as earned based on that
			// item alone.
			return CheckRewardExistance(tournamentReward.OptionalItems[0], currectCollectedPoints);
		}

		public static bool CheckRewardExistance(TournamentReward.Item tournamentRewardItem, long currectCollectedPoints)
		{
			if (tournamentRewardItem == null || tournamentRewardItem.Steps == null) return false;
			foreach (var tournamentStep in tournamentRewardItem.Steps)
			{
				// A step counts only if its threshold is reached and its prize is not empty.
				if (currectCollectedPoints >= tournamentStep.Points && !(tournamentStep.Reward.IsEmpty())) return true;
			}
			return false;
		}

		/// <summary>
		/// True only when every step is empty.
		/// </summary>
		private static bool RewardIsEmpty(TournamentReward tournamentReward)
		{
			// A missing reward, or one with no items, counts as empty, so
			// GetTournamentTrophyParams skips it.
			if (tournamentReward == null || tournamentReward.OptionalItems == null || tournamentReward.OptionalItems.Count == 0)
				return true;

			foreach (var item in tournamentReward.OptionalItems)
			{
				foreach (var step in item.Steps)
				{
					if (!step.Reward.IsEmpty()) return false;
				}
			}
			return true;
		}

		public static Trophies.Parameters GetCurrentGeneralInfoTrophy(UserReadContext user, TournamentReward.Item tournamentRewardItem, UserPrize bonuses)
		{
			if (tournamentRewardItem == null || tournamentRewardItem.Steps == null || tournamentRewardItem.Steps.Count == 0)
				return null;

			bool bonusesIsProvided = bonuses != null;

			// If no bonuses are given, the first step that has a prize is used as a sample. The
			// trophy built from it has its amount set to zero, while a trophy built from given
			// bonuses keeps its amount.
			if (!bonusesIsProvided)
			{
				var item = tournamentRewardItem.Steps.FirstOrDefault(v => v.Reward != null);
				if (item == null)
					return null;

				bonuses = item.Reward;
			}

			var result = TrophiesHelper.GetTrophyItemContexts(user, bonuses, new TrophiesHelper.MakerParams() { ValueFormatRequired = true }).FirstOrDefault();
			if (result == null || bonusesIsProvided) return result;
			
			result.SetTrophyAmountZero();

			return result;
		}

		/// <summary>
		/// Yields one entry for the current step and for each step after it. Points are measured
		/// from the previous threshold, and each step's bonuses are its prize minus the previous
		/// step's prize. With steps (100, A) and (250, B), 180 points and current index 1, the
		/// entry has collected 80, required 150, bonuses B − A and IsCurrentStep set. Steps whose
		/// difference is null or empty are left out.
		/// </summary>
		public static IEnumerable<TournamentTrophyStepContext.Params> GetTrophyStepsParams(TournamentReward.Item tournamentRewardItem, long userCollectedPoints, int currentStepIndex, double bonusCoeff)
		{
			if (tournamentRewardItem == null || tournamentRewardItem.Steps == null || currentStepIndex == tournamentRewardItem.Steps.Count + 1)
				return null;

			var stepParamses = new List<TournamentTrophyStepContext.Params>();
			for (var i = 0; i < tournamentRewardItem.Steps.Count; i++)
			{
				if (i < currentStepIndex)
					continue;

				var currentReward = tournamentRewardItem.Steps[i];
				var prevReward = i == 0 ? null : tournamentRewardItem.Steps[i - 1];

				long prevRewardPoint = prevReward != null ? prevReward.Points : 0;

				long collectedPoints = userCollectedPoints - prevRewardPoint;
				long requiredpoints = currentReward.Points - prevRewardPoint;

				var bonuses = prevReward != null ? currentReward.Reward.Subtract(prevReward.Reward) : currentReward.Reward;

				if (bonuses == null || bonuses.IsEmpty()) continue;

				var stepParams = new TournamentTrophyStepContext.Params
				{
					Bonuses = bonuses,
					CollectedPoints = (int)collectedPoints,
					RequiredPoints = (int)requiredpoints,
					BonusScaleCoef = bonusCoeff,
					IsCurrentStep = i == currentStepIndex
				};

				stepParamses.Add(stepParams);
			}
			return stepParamses;
		}

		public static List<TournamentTrophyGroupItemContext.Params> GetTournamentTrophyParams(UserReadContext user, TournamentTrophyGroupParams parameters, ref List<TournamentTrophyGroupItemContext.Params> justAllianceRewardList)
		{
			// The caller's list is created if null and then appended to, so it can collect
			// alliance entries across several calls.
			if (justAllianceRewardList == null) justAllianceRewardList = new List<TournamentTrophyGroupItemContext.Params>();
			var contextParamses = new List<TournamentTrophyGroupItemContext.Params>();
			if (parameters == null || parameters.BonusScales == null || parameters.QuestState == null ||
				parameters.QuestState.Completions == null || parameters.QuestState.Completions[0].Tournament == null)
				return contextParamses;

			foreach (var bonusScale in parameters.BonusScales)
			{
				// The scale is multiplied by the coefficient before being reshaped, so thresholds
				// and prizes reflect the scaled values.
				var scaledBonusScle = bonusScale.ScaleBonuses(parameters.BonusScaleCoeff);
				var tournamentReward = GetTournamentReward(scaledBonusScle);
				if (parameters.QuestState.StateId == QuestStateId.Completed
					&& !CheckRewardExistance(tournamentReward, GetCurrentCollectedPoints(user, parameters.Quest, parameters.QuestState)))
					continue;

				if (RewardIsEmpty(tournamentReward)) continue;
			
				var contextParams = new TournamentTrophyGroupItemContext.Params
				{
					Reward = tournamentReward,
					TournamentState = parameters.QuestState,
					BonusScaleCoef = parameters.BonusScaleCoeff,
					CollectedPoints = parameters.CollectedPoints,
				};

				// Entries with an alliance reward go only to the ref list, and only if the user's
				// alliance has an alliance city; otherwise they are dropped. All other entries are
				// returned.
				if (tournamentReward != null && tournamentReward.ContainAllianceReward())
				{
					if (user.Alliance.City.HasAllianceCity)
						justAllianceRewardList.Add(contextParams);
				}
				else
					contextParamses.Add(contextParams);
			}
			return contextParamses;
		}

		public static IEnumerable<BonusScale> GetTournamentBonusScale(UserReadContext user, QuestState questState)
		{
			if (questState == null || questState.Completions == null || questState.Completions[0].Tournament == null) return null;
			var quest = user.Quests[questState.QuestId];
			if (quest == null) return null;

			var tournamentCoef = TournamentHelper.GetTournamentMultiplier(user, quest, questState);
			// User-point scales take priority; alliance scales are used only when the quest has
			// none.
			var tournamentScales = quest.TournamentUserPointsBonuses ?? TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
			var resultBonusScales = new List<BonusScale>();

			if (tournamentScales == null) return null;
			foreach (var tournamentScale in tournamentScales)
			{
				var scaledBonusScale = tournamentScale.ScaleBonuses(tournamentCoef);
				var tournamentReward = GetTournamentReward(scaledBonusScale);
				// For a completed quest, a scale is dropped unless its first item was earned at
				// the points from GetCurrentCollectedPoints. The scaled BonusScale is returned
				// rather than the reshaped reward.
				if (questState.StateId == QuestStateId.Completed && !CheckRewardExistance(tournamentReward, GetCurrentCollectedPoints(user, quest, questState)))
					continue;

				resultBonusScales.Add(scaledBonusScale);
			}
			return resultBonusScales;
		}

		/// <summary>
		/// Uses the same choice as GetTournamentBonusScale: the user's total gathered points when
		/// user scales exist, otherwise the alliance's overall points when alliance scales exist,
		/// otherwise 0.
		/// </summary>
		private static long GetCurrentCollectedPoints(UserReadContext user, Quest quest, QuestState questState)
		{
			if (quest == null || questState == null || questState.Completions == null) return 0;

			var completionTounrament = questState.Completions[0].Tournament;

			if (quest.TournamentUserPointsBonuses != null)
			{
				return TournamentHelper.GetTotalCollectedUserPoints(completionTounrament.GatheredUserPoints);
			}
			var allianceBonusScales = TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
			if (allianceBonusScales != null)
			{
				return completionTounrament.AllianceOverallPoints;
			}
			return 0;
		}

		public static List<int> GetSelectedReward(IEnumerable<TournamentTrophyGroupItemContext> bonuses)
		{
			var resultBonusesIds = new List<int>();

			foreach (var bonus in bonuses)
			{
				int? bonusesId = bonus.BonusId;

				// A single entry without a bonus id makes the whole result null rather than a
				// partial list.
				if (!bonusesId.HasValue)
					return null;

				// Duplicate ids are dropped and first-seen order is kept, so ids 3, 5, 3 give [3,
				// 5].
				if (!resultBonusesIds.Contains(bonus.BonusId.Value))
					resultBonusesIds.Add(bonus.BonusId.Value);
			}
			return resultBonusesIds;
		}

		public static bool CheckAllStepsComplated(TournamentReward.Item steps, long currPoints)
		{
			if (steps == null)
				return false;

			var lastStep = steps.Steps.LastOrDefault();
			if (lastStep == null)
				return false;

			// True once the points reach the last step's threshold; an item with no steps gives
			// false.
			return currPoints >= lastStep.Points;
		}

		public static string GetStepText(int stepIndex, int maxStep, bool allStepsCompleted)
		{
			// The step number is shown 1-based, so stepIndex 0 with maxStep 3 fills in 1 and 3.
			// The text is empty once all steps are completed.
			return !allStepsCompleted ? string.Format(Localizer.Instance.Localize("form-tournament-reward-currentStep"), stepIndex + 1, maxStep) : string.Empty;
		}

		public static UserPrize GetSelectedTournamentBonuses(IEnumerable<BonusScale> bonuses, List<int> selectedIds)
		{
			if (bonuses == null || selectedIds == null) return null;

			// Starts from a new prize, so when nothing matches the result is an empty prize rather
			// than null.
			UserPrize resultBonus = new UserPrize();
			foreach (var bonusScale in bonuses)
			{
				foreach (var bonus in bonusScale.Items)
				{
					// Every optional prize under every point key of every scale is merged if its
					// BonusesId is among the selected ids.
					foreach (var optionalBonus in bonus.Value.Where(optionalBonus => selectedIds.Contains(optionalBonus.BonusesId)))
					{
						resultBonus = resultBonus.Merge(optionalBonus);
					}
				}
			}
			return resultBonus;
		}
	}
}
