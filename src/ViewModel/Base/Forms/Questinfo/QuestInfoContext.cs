/*
 * Form view-model that shows one quest state, carried in State, through a type-specific
 * QuestBaseContext. RefreshContext classifies the quest from its completions and quest data,
 * installs the matching subclass in CurrentContext, then sets the form title and skip-button flag
 * and calls the transfer hook. OnHideButtonClick reads a user snapshot, sends a skip completion
 * command, resubscribes when the command succeeds, and leaves the form without waiting for the
 * result.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    public class QuestInfoContext : FormContext<QuestInfoContext.State>
    {
        /// <summary>
        /// Starts null and is replaced with a new context on each RefreshContext whose quest type
        /// matches a case.
        /// </summary>
        public readonly VariableContext<QuestBaseContext> CurrentContext = new VariableContext<QuestBaseContext>(null);
        public readonly VariableContext<QuestTransferBaseContext> QuestTransfer = new VariableContext<QuestTransferBaseContext>(null);
        public readonly BoolProperty ShowHideButton = new BoolProperty();

        public void RefreshContext(UserReadContext user)
        {
            QuestState state = CurrentState.QuestState.Get(user);
            Quest quest = user.Quests[state.QuestId];
            // There is no default case, so an unlisted type keeps the previous CurrentContext
            // while the title and button still refresh.
            switch (QuestsUtils.GetQuestType(state.Completions, quest))
            {
                case QuestsUtils.QuestType.Achievement:
                    CurrentContext.SetValue(new AchievementQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.ConstractionBuildings:
                    CurrentContext.SetValue(new BuildingQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.ConstractionTechnologies:
                    CurrentContext.SetValue(new TechnologyQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.ConstractionTroops:
                    CurrentContext.SetValue(new TroopsQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.RaidAndSimpleLocations:
                    CurrentContext.SetValue(new LocationsQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.Ability:
                    CurrentContext.SetValue(new AbilityQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.DynamicMine:
                    CurrentContext.SetValue(new DynamicMineQuestContext(CurrentState.QuestState));
                    break;
            }
            // Passes false as the last title flag, while QuestBaseContext passes true and appends
            // a period.
            TitleText.Set(QuestsHelper.GetQuestTitle(quest, state, QuestsHelper.GetRequiredSot(user, state), false));
            ShowHideButton.Set(QuestsHelper.IsQuestCanBeSkipped(state));
            SetQuestTransferContext(user, CurrentState.QuestState);
        }

        /// <summary>
        /// Empty in this class; an override can fill QuestTransfer from the same state reference.
        /// </summary>
        protected virtual void SetQuestTransferContext(UserReadContext user, UserRef<QuestState> questStateRef)
        {
        }

        public void OnHideButtonClick()
        {
            if (CurrentState.QuestState.IsNull)
                return;
            QuestState state;
            QuestCompletionByClient completion;
            // State and completion are copied out inside the using block, so the read context is
            // disposed before the command is built.
            using (UserReadContext user = AppModel.ReadUser())
            {
                state = CurrentState.QuestState.Get(user);
                completion = user.Quests.GetCompletionByClient(state);
            }
            if (completion == null)
                return;
            // Skipping is sent only when the state allows it and has not been skipped yet.
            if (!QuestsHelper.IsQuestCanBeSkipped(state) || QuestsHelper.IsQuestStateSkipped(state))
                return;
            var tryCompleteQuestCmd = new TryCompleteQuestCmd(QuestCompletionByClientCode.Skipped, completion.Param);
            tryCompleteQuestCmd.IfOk(cmd => MarkAsDirtyAndResubscribe()).Execute();
            // Runs right away, before the command's result arrives.
            OnBackClick();
        }

        public class State
        {
            public UserRef<QuestState> QuestState;
            public Quest CurrentQuest;

            /// <summary>
            /// Returns the same reference as QuestState.
            /// </summary>
            public UserRef<QuestState> CurrentQuestState { get { return QuestState; } }

            public State(UserRef<QuestState> qs)
            {
                QuestState = qs;
            }

            public State(UserRef<QuestState> qs, Quest quest) : this(qs)
            {
                CurrentQuest = quest;
            }

            /// <summary>
            /// Leaves QuestState at its default value.
            /// </summary>
            public State()
            {
            }
        }
    }
}
