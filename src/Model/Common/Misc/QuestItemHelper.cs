/*
 * Chooses how a quest entry is drawn and grouped in the quest list: its layout size, info size,
 * position within its group, group index and localized group heading, plus texts for the claim
 * button and the deadline. The layout and group choices return the int values of private enums, so
 * the order of their members is the contract with callers, and reordering them changes every id
 * returned. Size depends on two flags, an active deadline and visible progress, plus a separate
 * reward flag. Grouping follows a fixed precedence: completed, then recommended, then deadline,
 * then category.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using System;
using System.Collections.Generic;
using QuestCompletion = Assets.Model.Base.Gameplay.Quests.Completions.QuestCompletion;

namespace Assets.Model.Common.Misc
{

    public static class QuestItemHelper
    {
        #region Inner type

        /// <summary>
        /// Values 0 to 5: three sizes, each first without and then with a reward; GetQuestUiTypeId
        /// returns them as ints.
        /// </summary>
        private enum QuestUiType
        {
            NornalSizeWithoutReward,
            NornalSizeWithReward,
            MiddleSizeWithoutReward,
            MiddleSizeWithReward,
            LargeSizeWithoutReward,
            LargeSizeWithReward,
        }

        private enum QuestInfoUiType
        {
            Normal,
            Middle,
            Large,
        }

        /// <summary>
        /// Group order as returned by DefineGroupIndex and GetQuestGroupIndex; Completed is 0.
        /// </summary>
        private enum QuestGroup
        {
            Completed,
            Recommended,
            TimeDeadline,
            Construction,
            Research,
            Military,
            Achievement,
            Tutorial,
        }

        /// <summary>
        /// Position of an item inside its group, chosen by GetQuestStructureUiTypeId.
        /// </summary>
        private enum QuestStructureUiType
        {
            Normal,
            FirstInGroup,
            LastInGroup,
            TheOnlyInGroup,
        }

        #endregion

        public static int GetQuestUiTypeId(UserReadContext user, QuestState questState, bool rewardExistance, bool progressVisibility)
        {
            // A deadline counts only while the quest is not completed, or when it is completed but
            // the user's quests mark it failed; a completed quest that did not fail drops to a
            // smaller size.
            bool haveTimeDeadline = questState.TimeDeadline.HasValue && ((questState.StateId != QuestStateId.Completed) || user.Quests.IsFailed(questState));
            // Both flags give the large size: a deadline, visible progress and a reward give 5.
            if (haveTimeDeadline && progressVisibility && rewardExistance)
            {
                return (int)QuestUiType.LargeSizeWithReward;
            }
            if (haveTimeDeadline && progressVisibility)
            {
                return (int)QuestUiType.LargeSizeWithoutReward;
            }
            // Exactly one flag gives the middle size: 3 with a reward here, otherwise 2 from the
            // next check.
            if (haveTimeDeadline || progressVisibility)
            {
                if (rewardExistance)
                {
                    return (int)QuestUiType.MiddleSizeWithReward;

                }
            }
            if (haveTimeDeadline || progressVisibility)
            {
                return (int)QuestUiType.MiddleSizeWithoutReward;
            }
            // With neither flag the size is normal: 1 with a reward and 0 without.
            if (rewardExistance)
            {
                return (int)QuestUiType.NornalSizeWithReward;
            }
            return (int)QuestUiType.NornalSizeWithoutReward;
        }

        public static int GetQuestInfoUiTypeId(UserReadContext user, QuestState questState, bool progressVisibility)
        {
            // Uses the same deadline rule as GetQuestUiTypeId, so the info size matches the item
            // size: both flags give Large (2), one gives Middle (1), none gives Normal (0).
            bool haveTimeDeadline = questState.TimeDeadline.HasValue && ((questState.StateId != QuestStateId.Completed) || user.Quests.IsFailed(questState));
            if (haveTimeDeadline && progressVisibility)
            {
                return (int)QuestInfoUiType.Large;
            }
            return (haveTimeDeadline || progressVisibility) ? (int)QuestInfoUiType.Middle : (int)QuestInfoUiType.Normal; 
        }

        public static int GetQuestStructureUiTypeId(bool isFirstInGroup, bool isLastInGroup)
        {
            // A single item is both first and last, so that case is checked before the two single
            // flags.
            if (isFirstInGroup && isLastInGroup)
            {
                return  (int)QuestStructureUiType.TheOnlyInGroup;
            }
            if (isFirstInGroup)
            {
                return (int)QuestStructureUiType.FirstInGroup;
            }
            if (isLastInGroup)
            {
                return (int)QuestStructureUiType.LastInGroup;
            }
            return (int)QuestStructureUiType.Normal;
        }

        public static int DefineGroupIndex(QuestState questState, Quest quest, bool isRecoommended)
        {
            // Checks run in precedence order: a completed quest is grouped as completed even if it
            // is recommended or has a deadline, and a recommended quest goes ahead of its
            // deadline.
            if (questState.StateId == QuestStateId.Completed)
            {
                return (int)QuestGroup.Completed;
            }
            if (isRecoommended)
            {
                return (int)QuestGroup.Recommended;
            }
            if (questState.TimeDeadline != null)
            {
                return (int)QuestGroup.TimeDeadline;
            }
            // Categories with no mapping, such as Gift, fall back to the Completed
            // group index.
            return GetQuestGroupIndex(quest.CategoryId);
        }

        public static int GetQuestGroupIndex(QuestCategoryId questCategory)
        {
            // Raid, RaidStory and Military share one group; the same categories map to headings in
            // GetQuestGroupTitle.
            switch (questCategory)
            {
                case QuestCategoryId.Construction:
                    return (int)QuestGroup.Construction;
                case QuestCategoryId.Research:
                    return (int)QuestGroup.Research;
                case QuestCategoryId.Raid:
                case QuestCategoryId.RaidStory:
                case QuestCategoryId.Military:
                    return (int)QuestGroup.Military;
                case QuestCategoryId.Achievement:
                    return (int)QuestGroup.Achievement;
                case QuestCategoryId.Tutorial:
                    return (int)QuestGroup.Tutorial;
                default:
                    return (int)QuestGroup.Completed;
            }
        }

        /// <summary>
        /// Returns a localization key, not text; GetFullGroupTitle localizes it. Unmapped
        /// categories give an empty key.
        /// </summary>
        public static string GetQuestGroupTitle(QuestCategoryId questCategory)
        {
            switch (questCategory)
            {
                case QuestCategoryId.Construction:
                    return "forms-questsForm-questGroup-construction";
                case QuestCategoryId.Research:
                    return "forms-questsForm-questGroup-scientific";
                case QuestCategoryId.Raid:
                case QuestCategoryId.RaidStory:
                case QuestCategoryId.Military:
                    return "forms-questsForm-questGroup-military";
                case QuestCategoryId.Achievement:
                    return "forms-questsForm-questGroup-achievement";
                case QuestCategoryId.Tutorial:
                    return "forms-questsForm-questGroup-wizard";
                default:
                    return string.Empty;
            }
        }

        public static string GetFullGroupTitle(QuestState questState, Quest quest, bool isRecoommended)
        {
            if (questState.StateId == QuestStateId.Completed)
            {
                return Localizer.Instance.Localize("forms-questsForm-questGroup-completed");
            }
            if (isRecoommended)
            {
                return Localizer.Instance.Localize("forms-questsForm-questGroup-recommended");
            }
            // Unlike DefineGroupIndex, a Gift quest without a deadline gets the temporary heading
            // here, while its index falls to the Completed group.
            if ((questState.TimeDeadline != null) || (quest.CategoryId == QuestCategoryId.Gift))
            {
                return Localizer.Instance.Localize("forms-questsForm-questGroup-temporary");
            }
            return Localizer.Instance.Localize(GetQuestGroupTitle(quest.CategoryId));
        }

        public static string GetClaimRewardButtonText(UserReadContext user, QuestState questState)
        {
            // Returns a key, not localized text; a failed quest's button gets the failed label
            // instead of the claim label.
            return user.Quests.IsFailed(questState) ? "forms-questsForm-questItem-failedQuest-buttonText"  : "forms-questsForm-questItem-claimReward";
        }

        public static bool CheckIfIsAchievement(List<QuestCompletion> questCompletions)
        {
            // A null list counts as an achievement. Otherwise only the first completion is
            // checked, and the quest is an achievement when that completion has no building, troop
            // or technology condition.
            return (questCompletions == null) || ((questCompletions[0].ByBuilding == null) && (questCompletions[0].ByTroops == null) 
                                                  && (questCompletions[0].ByTechnology == null));
        }

        public static string GetDeadLineTime(TimeSpan time)
        {
            var message = Localizer.Instance.Localize("forms-questsForm-questGroup-tempQuest-leftTimeToDeadline");
            // The time is formatted in full mode after the localized label, and the pair is
            // wrapped in the bracketed markup.
            return string.Format("[FEF5BC]{0} {1}[-]", message, DateFormatHelper.GetDateTimeString(time, DateFormatModes.Full, true, false));
        }
    }
}
