/*
 * Holds a user's quest data: the last quest id, the opened quest states, completed wizard
 * prototype ids and one data object per quest family. Update takes every family object and the id
 * list by reference from the incoming data. It then rebuilds the incoming states as a map keyed by
 * QuestId and merges them into OpenedStateById through UpdatableUtils. Finally it asks the user's
 * quest list to filter, cache and signal. OpenedStateById is JsonSkip and is rebuilt here from the
 * serialized OpenedStates of the incoming data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestData : IUpdatable<UserQuestData>
    {
        [Json("n")]
        public int LastQuestId;

        [Json("q")]
        public List<QuestState> OpenedStates;

        [Json("c")]
        public List<int> WizardCompletedPrototypeIds;

        [Json("o")]
        public UserQuestDataConstruction ConstructionData;

        [Json("g")]
        public UserQuestDataGift GiftData;

        [Json("z")]
        public UserQuestDataMines MinesData;

        [Json("x")]
        public UserQuestDataFeatures FeatureData;

        [Json("e")]
        public UserQuestDataDiscount DiscountData;

        [Json("b")]
        public UserQuestDataRobbery RobberyData;

        [Json("l")]
        public UserQuestDataFluent FluentData;

        [Json("a")]
        public UserQuestDataDaily DailyData;

        [Json("s")]
        public UserQuestDataFirstDeposit FirstDepositData;

        [Json("k")]
        public UserQuestDataWizard WizardData;

        #region restored

        [JsonSkip]
        public Dictionary<int, QuestState> OpenedStateById;
        #endregion

        public void Update(UserEditContext user, UserQuestData other)
        {
            LastQuestId = other.LastQuestId;
            WizardCompletedPrototypeIds = other.WizardCompletedPrototypeIds;
            ConstructionData = other.ConstructionData;
            GiftData = other.GiftData;
            MinesData = other.MinesData;
            FeatureData = other.FeatureData;
            DiscountData = other.DiscountData;
            RobberyData = other.RobberyData;
            FluentData = other.FluentData;
            DailyData = other.DailyData;
            FirstDepositData = other.FirstDepositData;
            WizardData = other.WizardData;

            // ToDictionary throws when two incoming states share a QuestId or when the incoming
            // OpenedStates is null. By then the fields above are already assigned.
            var openedStateById = other.OpenedStates.ToDictionary(q => q.QuestId);
            // The first lambda forwards to QuestState.Update for states UpdatableUtils pairs with
            // an incoming one. The second lambda receives single states from UpdatableUtils.
            UpdatableUtils.Update(user, ref OpenedStateById, openedStateById,
                                  (u, t, o) => t.Update(u, o),
                                  (u, state) =>
                                      {
                                          // The quest is looked up by the state's QuestId, and a
                                          // state with no known quest is skipped.
                                          var oldQuest = u.Quests[state.QuestId];
                                          if (oldQuest == null) return;

                                          if (oldQuest.CategoryId == QuestCategoryId.FirstDeposit)
                                          {
                                              // A first-deposit state without a deadline schedules
                                              // nothing. After the null check the cast to DateTime
                                              // cannot fail.
                                              if (state.TimeDeadline != null)
                                                  AppModel.LocalNotifications.ScheduleAggressivePackExpired((DateTime) state.TimeDeadline);
                                          }
                                      });
            // These three calls run once, after every state is merged, so they see the final map.
            user.Quests.FilterTopAchievement();
            user.Quests.CacheStates();
            user.Quests.StatesChanged.Enqueue();
        }

        /// <summary>
        /// Uses the same multiply-by-397 and XOR scheme as QuestState.CalcHash. Family objects add
        /// their GetHashCode. Opened states add each state's own CalcHash through OpenedStateById
        /// rather than through the OpenedStates list.
        /// </summary>
        public int CalcHash()
        {
            int result = LastQuestId;
            result = (result*397) ^ (ConstructionData != null ? ConstructionData.GetHashCode() : 0);
            result = (result*397) ^ (GiftData != null ? GiftData.GetHashCode() : 0);
            result = (result*397) ^ (MinesData != null ? MinesData.GetHashCode() : 0);
            result = (result*397) ^ (FeatureData != null ? FeatureData.GetHashCode() : 0);
            result = (result*397) ^ (DiscountData != null ? DiscountData.GetHashCode() : 0);
            result = (result*397) ^ (RobberyData != null ? RobberyData.GetHashCode() : 0);
            result = (result*397) ^ (FluentData != null ? FluentData.GetHashCode() : 0);
            result = (result*397) ^ (DailyData != null ? DailyData.GetHashCode() : 0);
            result = (result*397) ^ (FirstDepositData != null ? FirstDepositData.GetHashCode() : 0);
            result = (result*397) ^ (OpenedStateById != null ? OpenedStateById.CalcHash(o => o.Value.CalcHash()) : 0);
            result = (result*397) ^ (WizardCompletedPrototypeIds != null ? WizardCompletedPrototypeIds.CalcHash() : 0);
            return result;
        }
    }
}
