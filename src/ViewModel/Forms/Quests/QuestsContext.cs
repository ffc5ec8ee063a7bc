/*
 * Builds the quests form list: one recommended quest plus grouped rows of completed, tutorial,
 * temporary, military, construction, research and achievement quests. The list is rebuilt on every
 * Refresh when quest states change. The recommended quest is computed first so its id can be
 * filtered out of most groups. Each row shares one CloseQuestContext, created when the form is
 * enabled and flushed when it is disabled. Row clicks report back so the selected index is saved
 * into the form State.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Questinfo;
using UnityEngine;

namespace Assets.ViewModel.Forms.Quests
{
    public class QuestsContext : FormContext<QuestsContext.State>
    {
        public Action OnQuestsLoaded;
        private CloseQuestContext _closeQuestsContext;
        /// <summary>
        /// Id of the current recommended quest, or 0 when there is none. MakeItemContexts skips
        /// quests with this id.
        /// </summary>
        private int _recommendedQuestId;

        /// <summary>
        /// Per-form state; SelectedListItemIndex is copied into SelectedIndex on Subscribe.
        /// </summary>
        public class State
        {
            public int SelectedListItemIndex;
            public Vector3 ScrollPosition;
        }

        public readonly Collection<QuestItemContext> QuestsCollection = new Collection<QuestItemContext>();
        public readonly QuestItemContext RecommendedQuest = new QuestItemContext();
        public readonly IntProperty ScrollPosIndex = new IntProperty();
        public readonly IntProperty SelectedIndex = new IntProperty();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-questsForm-headerTitle");   
        }

        protected override void OnEnabled()
        {
            _closeQuestsContext = new CloseQuestContext();
        }

        protected override void OnDisabled()
        {
            _closeQuestsContext.Flush();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
            Subscriber.Enable(user.Quests.StatesChanged);

            if (CurrentState != null)
                SelectedIndex.Set(CurrentState.SelectedListItemIndex);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Must run before GetQuestsList, because the groups filter on _recommendedQuestId.
            GetReccomendedQuestParams(user);
            QuestsCollection.Set(GetQuestsList(user));

            if (OnQuestsLoaded != null)
                OnQuestsLoaded();
        }

        private void SaveSelectedListItemIndex(int index)
        {
            if (CurrentState == null)
                return;

            CurrentState.SelectedListItemIndex = index;
        }

        private IEnumerable<QuestItemContext> GetQuestsList(UserReadContext user)
        {
            // The concatenation order is the list order, and each group marks its own first and
            // last rows.
            var questsList = GetCompletedQuests(user)
                .Concat(GetTutorialQuests(user))
                .Concat(GetTemporaryQuests(user))
                .Concat(GetMilitaryQuests(user))
                .Concat(GetConstructionQuests(user))
                .Concat(GetScientificQuests(user))
                .Concat(GetAchievmentQuests(user)).ToList();


            for (int i = 0; i < questsList.Count; i++)
            {
                // Each item stores its own index, e.g. with 3 items: 0, 1, 2.
                questsList[i].SetIndexInCollection(i);
                // Clicks write the index into State so Subscribe can restore it into
                // SelectedIndex.
                questsList[i].OnClick += SaveSelectedListItemIndex;
            }

            return questsList;
        }

        private IEnumerable<QuestItemContext> GetTutorialQuests(UserReadContext user)
        {
            var tutorialQuests = user.Quests.GetTutorialQuests();
            // An uncompleted quest with prototype 200184 is added as an extra first row; once it
            // is completed, no extra is added.
            var finalTutorialQuest = tutorialQuests.FirstOrDefault(s => s.PrototypeId == 200184);
            if (finalTutorialQuest != null && finalTutorialQuest.StateId == QuestStateId.Completed)
                finalTutorialQuest = null;

            return MakeItemContexts(user, tutorialQuests, finalTutorialQuest);
        }

        private IEnumerable<QuestItemContext> GetCompletedQuests(UserReadContext user)
        {
            var completedQuests = user.Quests.GetCompletedQuests();
            // Only the first 10 completed quests are listed, and this group does not filter out
            // the recommended quest.
            var completedItems =
                completedQuests.Take(10)
                    .Select((item, index) => ContextUtils.Make<QuestItemContext, QuestItemContext.Params>(new QuestItemContext.Params
                        {
                            CloseQuestContext = _closeQuestsContext,
                            CurrQuestState = new UserRef<QuestState>(user, item),
                            CurrQuest = user.Quests[item.QuestId],
                            IsFirstInGroup = index == 0
                        }))
                        .ToList();

            if(completedItems.Count != 0)
                completedItems[completedItems.Count - 1].MarkAsLastInGroup();

            return completedItems;
        }

        private IEnumerable<QuestItemContext> GetAchievmentQuests(UserReadContext user)
        {
            var achievmentQuests = user.Quests.GetSortedAchievementQuests();

            // The limit equals the full count, so every achievement quest except the recommended
            // one is listed.
            var limit = achievmentQuests.Count;

            return MakeItemContexts(user, achievmentQuests, null, true, limit);
        }

        private IEnumerable<QuestItemContext> GetMilitaryQuests(UserReadContext user)
        {
            // With story raids enabled, opened story quests come first, and Union drops duplicates
            // that are also in the military list.
            var militaryQuests = AppModel.Settings.Features.StoryRaidsEnabled
                ? user.Quests.GetOpenedStoryQuests().Union(user.Quests.GetSortedMilitaryQuests())
                : user.Quests.GetSortedMilitaryQuests();       

            return MakeItemContexts(user, militaryQuests);
        }

        private IEnumerable<QuestItemContext> GetScientificQuests(UserReadContext user)
        {
            var scienceQuests = user.Quests.GetResearchQuests();

            return MakeItemContexts(user, scienceQuests);
        }

        private IEnumerable<QuestItemContext> GetConstructionQuests(UserReadContext user)
        {
            var constructionQuests = user.Quests.GetConstructionQuests();

            return MakeItemContexts(user, constructionQuests);
        }

        private IEnumerable<QuestItemContext> GetTemporaryQuests(UserReadContext user)
        {
            var otherQuests = user.Quests.GetTemporaryQuests();

            // An uncompleted FacebookIdState quest is appended at the end of the temporary group,
            // since pastInBegin is false.
            var fbQuestState = user.Quests.FacebookIdState;
            if (fbQuestState != null && fbQuestState.StateId == QuestStateId.Completed)
                fbQuestState = null;

            return MakeItemContexts(user, otherQuests, fbQuestState, false);
        }

        private void GetReccomendedQuestParams(UserReadContext user)
        {
            var recommendedQuest = user.Quests.GetRecommendedQuest();
            // With no recommended quest, the previous recommended id and parameters are cleared.
            if (recommendedQuest == null)
            {
                _recommendedQuestId = 0;
                QuestsUtils.RecommendedQuestParameters = null;
                return;
            }

            // Building parameters are published only when the first completion is a building one;
            // any other kind clears them.
            if (recommendedQuest.Completions != null
                && recommendedQuest.Completions[0].ByBuilding != null)
            {
                QuestsUtils.RecommendedQuestParameters =
                    new QuestsUtils.RecommendedQuestBuildingParameters
                    {
                        BuildingTypeId = recommendedQuest.Completions[0].ByBuilding.SotId,
                        Level = recommendedQuest.Completions[0].ByBuilding.Level
                    };
            }
            else
            {
                QuestsUtils.RecommendedQuestParameters = null;
            }

            _recommendedQuestId = recommendedQuest.QuestId;
            RecommendedQuest.Set(new QuestItemContext.Params
            {
                CurrQuestState = new UserRef<QuestState>(user, recommendedQuest),
                CurrQuest = user.Quests[recommendedQuest.QuestId],
                IsFirstInGroup = true,
                IsReccomended = true
            });
        }

        /// <summary>
        /// Takes up to limit quests other than the recommended one and reserves one slot for
        /// additionalState: with limit 4 and an extra row, 3 quests plus the extra make 4 rows. A
        /// leading extra gets index 0 and shifts the others to 1 through 3, so only it is first in
        /// its group. A trailing extra gets the next index. The last row is then marked last in
        /// group.
        /// </summary>
        private List<QuestItemContext> MakeItemContexts(UserReadContext user, IEnumerable<QuestState> quests,
            QuestState additionalState = null, bool pastInBegin = true,
            int limit = 4)
        {
            if (additionalState != null)
                limit--;

            var itemContexts =
                quests.Where(qs => qs.QuestId != _recommendedQuestId).Take(limit)
                    .Select((state, index) =>
                        CreateContext(user, state, (additionalState != null && pastInBegin) ? index + 1 : index))
                    .ToList();

            if (additionalState != null && pastInBegin)
                itemContexts.Insert(0, CreateContext(user, additionalState, 0));

            if (additionalState != null && !pastInBegin)
                itemContexts.Add(CreateContext(user, additionalState, itemContexts.Count));

            if (itemContexts.Count != 0)
                itemContexts[itemContexts.Count - 1].MarkAsLastInGroup();

            return itemContexts;
        }

        /// <summary>
        /// IsFirstInGroup comes only from index 0; the row's position in the whole collection is
        /// set later by GetQuestsList.
        /// </summary>
        public QuestItemContext CreateContext(UserReadContext user, QuestState state, int index)
        {
            return ContextUtils.Make<QuestItemContext, QuestItemContext.Params>(new QuestItemContext.Params
            {
                CloseQuestContext = _closeQuestsContext,
                CurrQuestState = new UserRef<QuestState>(user, state),
                CurrQuest = user.Quests[state.QuestId],
                IsFirstInGroup = index == 0
            });
        }
    }
}
