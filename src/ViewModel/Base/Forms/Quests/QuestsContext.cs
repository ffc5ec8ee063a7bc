/*
 * Drives the quest list form by pulling the recommended quest and the sectioned quest list from
 * QuestsFilterHelper on each refresh. It then flags wizard targets, whether the recommended quest
 * is a tutorial and whether any completed quests exist. A CloseQuestContext is created when the
 * form is enabled and flushed when it is disabled. Every list item built in Refresh shares that
 * context, so Refresh depends on OnEnabled having run first. The scroll-memory flag is kept in the
 * form's State so that a later Subscribe can restore it into the bindable property.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common.AbTests;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.Model.Base.Common;
using Assets.Model.Common;
using Assets.ViewModel.Forms.Quests;
using static Assets.Model.AppModel;

namespace Assets.ViewModel.Base.Forms.Quests
{
    public class QuestsContext : FormContext<QuestsContext.State>
	{
        /// <summary>
        /// Form state: RememberScrollPosition is written by the RememberScrollPosition method and
        /// copied back into RememberScrollPositionVal in Subscribe.
        /// </summary>
        public class State
		{
			public bool RememberScrollPosition;
			public int SelectedListItemIndex;
			public UnityEngine.Vector3 ScrollPosition;
		}

		/// <summary>
		/// Raised from Refresh once the collection and its wizard flags are set, but before
		/// HasCompletedQuests and the tutorial flags are updated, so handlers see the new items
		/// alongside the previous values of those flags.
		/// </summary>
		public Action                     OnQuestsLoaded;
		public readonly Collection<QuestItemContext> QuestsCollection = new Collection<QuestItemContext>();

        public readonly QuestItemContext RecommendedQuest = new QuestItemContext();
		/// <summary>
		/// Prototype id of the recommended quest, filled through the out parameter of
		/// GetRecommendedQuestParams; it is -1 when no quest is recommended.
		/// </summary>
		private long _recommendedQuestId;

		public readonly IntProperty     ScrollPosIndex         = new IntProperty();
		public readonly BoolProperty    RememberScrollPositionVal = new BoolProperty();
		public readonly BoolProperty    HasCompletedQuests     = new BoolProperty();
		public readonly BoolProperty    RecommendedQuestIsTutorial     = new BoolProperty();
		public readonly BoolProperty    TutorialCompleted     = new BoolProperty();
		/// <summary>
		/// True when some completed item in QuestsCollection was flagged; the RecommendedQuest flag
		/// does not affect it.
		/// </summary>
		public readonly BoolProperty    HasWizardTarget = new BoolProperty();

		private CloseQuestContext _closeQuestsContext;

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-questsForm-headerTitle");
		}

		protected override void OnEnabled()
		{
			// A new instance each time the form is enabled; all list items built in Refresh share
			// it until OnDisabled flushes it.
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

			// When CurrentState is null, the property keeps whatever value it already had.
			if (CurrentState != null)
			{
				RememberScrollPositionVal.Set(CurrentState.RememberScrollPosition);
			}
		}

        protected override void Refresh(UserReadContext user)
        {
			RecommendedQuest.Set(user, QuestsFilterHelper.GetRecommendedQuestParams(user, out _recommendedQuestId));
            long clientProtoId = _recommendedQuestId - 200000; // state.PrototypeId хранится на 200k больше чем prototypeClientId в таблице;
            StaticQuestData questData = StaticData.Current.QuestData;

			// Built after the recommended quest so that _recommendedQuestId is already filled when
			// it is passed on.
			QuestsCollection.Set(QuestsFilterHelper.GetSortedQuestsList(user, _closeQuestsContext, _recommendedQuestId));

            // квесты с кнопками, чтобы открыть управление войской, камеру приличия...
			RecommendedQuest.IsWizardTarget.Set(IsWizardTarget(RecommendedQuest));
			// At most one completed item gets the flag: the first in collection order for which
			// IsWizardTarget holds, and later matches are set to false. For example, if the second
			// and fourth completed items qualify, only the second is flagged.
			bool isWizardTargetSet = false;
            foreach (QuestItemContext item in QuestsCollection.Where(item => item.IsCompleted))
            {
				bool isWizardTarget = !isWizardTargetSet && IsWizardTarget(item);
                item.IsWizardTarget.Set(isWizardTarget);
                isWizardTargetSet |= isWizardTarget;
            }
            HasWizardTarget.Set(isWizardTargetSet);

            if (OnQuestsLoaded != null) OnQuestsLoaded();

            RememberScrollPosition();

			HasCompletedQuests.Set(QuestsFilterHelper.CheckForCompletedQuests(user));
			// Inclusive range check on the client prototype id. With no recommended quest the id
			// is -1, so clientProtoId is -200001 and is still compared against the range.
			RecommendedQuestIsTutorial.Set(clientProtoId >= questData.TutotialQuestMinPrototypeId &&
                                           clientProtoId <= questData.TutotialQuestMaxPrototypeId);

			// If the user has no state for this prototype the result is null, and
			// TutorialCompleted becomes false.
			var tutorialQuest = user.Quests.GetStateByPrototype(200184);
			TutorialCompleted.Set(tutorialQuest != null && tutorialQuest.StateId == QuestStateId.Completed);
        }

		/// <summary>
		/// A null item yields false. Outside the ElvesUnityWizard group an item qualifies when it
		/// is first in its group. Inside that group it qualifies when its prototype is in
		/// NewWizardPrototypeIds.
		/// </summary>
		private static bool IsWizardTarget(QuestItemContext item)
		{
			if (item == null)
			{
				return false;
			}

			if (!AbTest.IsUserInGroup(AbTestGroupId.ElvesUnityWizard))
			{
				// Правила для группы "contrmiss" или пользователей без эксперимента и AbTest.Settings.Experiment != elvesunity
				return item.IsFirstInGroup;
			}

			// Правила для группы "elvesunity"
			return QuestsHelper.NewWizardPrototypeIds.Contains(item.QuestPrototypeId);
		}

        /// <summary>
        /// Sets both the bindable property and, when state exists, the stored flag, so the next
        /// Subscribe restores true.
        /// </summary>
        private void RememberScrollPosition()
		{
			RememberScrollPositionVal.Set(true);
			if (CurrentState == null) return;
			CurrentState.RememberScrollPosition = true;
        }
    }
}
