/*
 * Fills the reward list and description of the quest-reward popup from one notification. Set picks
 * the reward source by notification type: the notification's own prize, the current loyalty prize,
 * a static bonus pack, a tournament bonus scale, a virality achievement, the best applied alliance
 * achievement level, an alliance mission chest, or, for any other type, the quest state the
 * notification points to. Each source is turned into trophy parameters by
 * TrophiesHelper.GetTrophyItemContexts and loaded into QuestRewardsList. DescriptionText then
 * takes the notification message, except for the loyalty prize, which formats its own text with
 * the current day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.Model.Common.Logging;

namespace Assets.ViewModel.Base.Controls.NotificationPopup
{
    public class QuestRewardNotificationContext : SimpleContext
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public readonly Collection<TrophyItemMiniContext> QuestRewardsList = new Collection<TrophyItemMiniContext>();
        public readonly StringProperty DescriptionText = new StringProperty();

        public void Set(UserReadContext user, Notification notification)
        {
            if (notification == null)
            {
                return;
            }

            switch (notification.TypeId)
            {
                case UiNotificationTypeId.SessionChestReceived:
                    QuestRewardsList.Set(user, TrophiesHelper.GetTrophyItemContexts(user, notification.Prize));
                    break;
                case UiNotificationTypeId.LoyalityPrizeObtained:
                    // The loyalty prize is read from the user's current loyalty program, not from
                    // the notification.
                    var prize = DailyLoyaltyHelper.GetCurrentLoyaltyProgramPrize(user);
                    QuestRewardsList.Set(user, TrophiesHelper.GetTrophyItemContexts(user, prize));
                    // An empty or null message falls back to the localized text; either string is
                    // then formatted with the loyalty program's current day.
                    string description = !string.IsNullOrEmpty(notification.Message)
                                             ? notification.Message
                                             : Localizer.Instance.Localize("ui-notification-dailyLoyaltyProgramRewardReceived");
                    DescriptionText.SetWithFormat(description, user.LoyalityProgram.CurrentDay);
                    // Returning here keeps the formatted text from being overwritten by the plain
                    // message below.
                    return;
                case UiNotificationTypeId.ItemActivated:
                    // ObjectId is used as the static bonus pack key.
                    QuestRewardsList.Set(user, GetStaticBonusPrize(user, (int)notification.ObjectId));
                    break;
                case UiNotificationTypeId.TournamentAwardReceived:
                    QuestRewardsList.Set(user, GetTournamentReward(user, notification));
                    break;
                case UiNotificationTypeId.ViralityRewardReceived:
                    QuestRewardsList.Set(user, GetViralityAchievementReward(user, notification));
                    break;
                case UiNotificationTypeId.AllianceAchievementBonusReceived:
                    QuestRewardsList.Set(user, GetAllianceAchievementReward(user, notification));
                    break;
                case UiNotificationTypeId.AllianceMissionChestReceived:
                    QuestRewardsList.Set(user, GetAllianceMissionChestReward(user, notification));
                    break;
                default:
                    // Any type not listed above must be a Notification<QuestState>, because this
                    // explicit cast throws for other notification classes.
                    var objNotification = (Notification<QuestState>)notification;
                    var questState = objNotification.Object.Get(user);
                    SetQuestRewardInfo(user, questState, notification.SelectedBonuses);
                    break;
            }

            // Every case except the loyalty prize ends here with the raw message as the
            // description.
            DescriptionText.Set(notification.Message);
        }

        /// <summary>
        /// Leaves QuestRewardsList unchanged when the quest state, the quest or the computed prize
        /// is null, so the list keeps whatever it held before.
        /// </summary>
        private void SetQuestRewardInfo(UserReadContext user, QuestState questState, List<int> selectableBonuses)
        {
            if (questState == null)
            {
                return;
            }

            var quest = user.Quests[questState.QuestId];
            if (quest == null)
            {
                return;
            }

            var completion = user.Quests.GetCompletionByDynamicMine(questState);

            // A quest state with a dynamic-mine completion takes its bonuses from QuestsHelper;
            // otherwise the earned bonuses are filtered by the selected bonus ids carried on the
            // notification.
            var prize = completion == null
                            ? user.Quests.GetEarnedBonuses(quest, questState, selectableBonuses)
                            : QuestsHelper.GetDynamicMineQuestBonuses(user, questState);

            if (prize == null)
            {
                return;
            }
            QuestRewardsList.Set(user, TrophiesHelper.GetTrophyItemContexts(user, prize));

        }

        private static IEnumerable<Parameters> GetStaticBonusPrize(UserReadContext user, int itemId)
        {
            UserPrize prize;
            // On a missing pack only a warning is logged; prize then holds the out parameter's
            // default and is passed on unchanged.
            if (!StaticData.Current.BlackMarketData.StaticBonusPacks.TryGetValue(itemId, out prize))
            {
                Log.Warn("No such bonus pack");
            }

            return TrophiesHelper.GetTrophyItemContexts(user, prize);
        }

        private static IEnumerable<Parameters> GetTournamentReward(UserReadContext user, Notification notification)
        {
            var rewardNotification = (Notification<QuestState>)notification;
            // Returns null when the referenced quest state is empty; otherwise the user's
            // tournament bonus scale for that state is narrowed to the notification's selected
            // bonuses.
            if (rewardNotification == null || rewardNotification.Object.IsNull)
            {
                return null;
            }

            var questState = rewardNotification.Object.Get(user);
            var scale = TournamentRewardHelper.GetTournamentBonusScale(user, questState);
            var prize = TournamentRewardHelper.GetSelectedTournamentBonuses(scale, notification.SelectedBonuses);

            return TrophiesHelper.GetTrophyItemContexts(user, prize);
        }

        private static IEnumerable<Parameters> GetViralityAchievementReward(UserReadContext user, Notification notification)
        {
            // ObjectId is read as an AchievementTypeId, and the reward shown is the one from the
            // previous achievement level.
            return notification == null ? null : ViralityHelper.GetPreviousAchievementReward(user, (AchievementTypeId)notification.ObjectId);
        }

        private static IEnumerable<Parameters> GetAllianceAchievementReward(UserReadContext user, Notification notification)
        {
            if (notification == null)
            {
                return null;
            }

            var typeId = notification.AllianceAchievementTypeId;
            var userAchievementInfo = user.Stats.AllianceAchievements.FirstOrDefault(a => a.TypeId == typeId);
            if (userAchievementInfo == null)
            {
                return null;
            }

            var achievementType = StaticData.Current.AllianceData.GetAchievementType(notification.AllianceAchievementTypeId);
            if (achievementType == null)
            {
                return null;
            }

            // The loop keeps the highest level whose bonus state is Applied and whose static bonus
            // has a user bonus. Example: levels 1 and 3 qualify and level 2 is Applied without a
            // user bonus, so the result is level 3's bonus whatever the iteration order. With no
            // qualifying level, bonus stays null and is passed on; starting at 0 means levels of 0
            // or below are never picked.
            int maxAchievedLevelWithReward = 0;
            AlianceAchievementBonusInfo bonus = null;

            var userLevelInfos = userAchievementInfo.LevelsInfo;
            foreach (var pair in userLevelInfos)
            {
                int level = pair.Key;
                var userLevelInfo = pair.Value;

                if (userLevelInfo.BonusState != AllianceAchievementBonusState.Applied)
                {
                    continue;
                }

                var levelInfo = achievementType.LevelsInfo.GetLevelInfo(level);
                var lvlBonusInfo = levelInfo.BonusInfo;

                if (!lvlBonusInfo.HasUserBonus())
                {
                    continue;
                }

                if (level <= maxAchievedLevelWithReward)
                {
                    continue;
                }

                maxAchievedLevelWithReward = level;
                bonus = lvlBonusInfo;
            }

            return TrophiesHelper.GetTrophyItemContexts(user, bonus);
        }

        private static IEnumerable<Parameters> GetAllianceMissionChestReward(UserReadContext user, Notification notification)
        {
            if (notification == null)
            {
                return null;
            }

            // Unlike GetStaticBonusPrize, the pack is indexed directly, with no handling of a
            // missing id.
            var prize = StaticData.Current.BlackMarketData.StaticBonusPacks[(int)notification.ObjectId];

            // The flag asks the trophy builder not to show the alliance reward part of the pack.
            return TrophiesHelper.GetTrophyItemContexts(user, prize, new TrophiesHelper.MakerParams { DoNotShowAllianceReward = true });
        }
    }
}
