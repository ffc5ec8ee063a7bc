/*
 * Quest info view model for achievement quests. Refresh goes back to the previous form once the
 * quest is no longer open. Otherwise it sets the default texts, runs CheckForComplition, decides
 * whether progress is shown and builds the available-robbery line. On completion,
 * CheckForComplition uses CheckIfRobberiesSuccess to pick the failed or the success outro and
 * status.
 */
using Assets.Model;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Quests;
using UnityEngine;

namespace Assets.ViewModel.Forms.Questinfo
{
    public class AchievementQuestContext : QuestBaseContext
    {
        #region Values

        //Данные
        public readonly QuestProgressContext UpgradeContext = new QuestProgressContext();
        public readonly StringProperty AvailableRobbery = new StringProperty();
        public readonly IntProperty StatusId = new IntProperty();
        public readonly StringProperty RewardText = new StringProperty();

        #endregion

        protected override void Subscribe(UserReadContext user)
        {
            base.Subscribe(user);
            // Adds a StatesChanged subscription on top of what the base class subscribes to.
            Subscriber.Enable(user.Quests.StatesChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);
            var questState = CurrentQuestState.Get(user);

            // Once the quest has no open state, the form closes itself instead of showing stale
            // data.
            if (!user.Quests.HasOpenState(questState.QuestId))
            {
                AppViewModel.Forms.OpenPrevious();
                return;
            }

            RewardText.Set(Localizer.Instance.Localize("forms-questInfo-claimReward"));
            ProgressText.Set(Localizer.Instance.Localize("forms-questInfo-commonProgress"));

            // Runs after the default RewardText is set, so a completed quest can overwrite it with
            // the failure button text.
            CheckForComplition(user, questState.StateId);
            UpgradeContext.Set(CurrentQuestState);

            var completions = questState.Completions;
            // Progress is shown when the first completion needs a stats value above 1, or a battle
            // completion has a positive resource target or initial robbery count, or the prototype
            // id matches 200184.
            ShowProgress.Set(completions != null && (
                completions[0].ByStats != null && completions[0].ByStats.ValueRequired > 1.0f ||
                completions[0].ByBattle != null && (
                    completions[0].ByBattle.TargetResources != null && completions[0].ByBattle.TargetResources > 0 ||
                    completions[0].ByBattle.InitialRobberyCount != null && completions[0].ByBattle.InitialRobberyCount > 0)) ||
                    questState.PrototypeId == 200184);

            if (completions == null)
                return;

            var formatStringAvailableRobbery = "";
            var battleCompletion = completions[0].ByBattle;
            if (battleCompletion != null)
            {
                string avalableRobeberyStr = Localizer.Instance.Localize("forms-quests-achievement-availableRobebry");
                int? avalableRobebery = null;
                
                // Example: InitialRobberyCount 5 and RobberyCount 3 give 2. When the target
                // resources or the initial count is missing, the user's own robbery counter is
                // used instead.
                if (battleCompletion.TargetResources != null && battleCompletion.InitialRobberyCount != null)
                    avalableRobebery = battleCompletion.InitialRobberyCount - battleCompletion.RobberyCount;
                else
                    avalableRobebery = user.Units.RobberyCounter;
                
                // If an operand is null, the nullable subtraction gives null, and the second
                // placeholder formats as empty.
                formatStringAvailableRobbery = string.Format("{0} {1}", avalableRobeberyStr,  avalableRobebery);

            }
            AvailableRobbery.Set(formatStringAvailableRobbery);
        }

        /// <summary>
        /// Works when mission is done, sets proper field, according to robbery result
        /// </summary>
        public override void CheckForComplition(UserReadContext user, QuestStateId stateId)
        {
            base.CheckForComplition(user, stateId);
            if (stateId == QuestStateId.Completed)
            {
                Completed.Set(true);
                // False shows the second outro, an OK button and Failed status. True and NonBattle
                // share the success branch.
                switch (CheckIfRobberiesSuccess(user))
                {
                    case BattleQuestResultType.False:
                        {
                            DescriptionText.Set(CurrentQuest.OutroText2);
                            RewardText.Set(Localizer.Instance.Localize("global-app_ok"));
                            StatusId.Set((int)BattleQuestResult.Status.Failed);
                            break;
                        }
                    case BattleQuestResultType.True:
                    case BattleQuestResultType.NonBattle:
                        {
                            DescriptionText.Set(CurrentQuest.OutroText ?? string.Empty);
                            // The description is shown only when the success outro text is not
                            // empty.
                            ShowDescriptionText.Set(!string.IsNullOrEmpty(DescriptionText.Value));
                            StatusId.Set((int) BattleQuestResult.Status.Success);
                            break;
                        }
                }

            }
        }
        #region Calculations

        private enum BattleQuestResultType
        {
            True,
            False,
            NonBattle
        }

        /// <summary>
        /// Returns NonBattle when there is no battle completion. Otherwise it returns False only
        /// after the deadline has passed with a requirement unmet, and True in every other case,
        /// including before the deadline.
        /// </summary>
        private BattleQuestResultType CheckIfRobberiesSuccess(UserReadContext user)
        {
            var questState = CurrentQuestState.Get(user);
            if (questState.Completions != null && questState.Completions[0].ByBattle != null)
            {
                var battleCompletion = questState.Completions[0].ByBattle;

                var robberyCountTarget = battleCompletion.InitialRobberyCount;
                var robberyCount = battleCompletion.RobberyCount;
                var minLevel = battleCompletion.MinDemandedUserLevel;
                var gotResources = battleCompletion.GotResources;
                var requiredResources = battleCompletion.TargetResources;
                var timeDeadline = questState.TimeDeadline;

                // Example: the deadline has passed, 1000 resources were required and 800 were
                // gained, so the result is False. If a minimum level is set, any robbery counted
                // also gives False.
                if (timeDeadline != null && timeDeadline <= user.Normalization.Time)
                    if ((requiredResources != null && gotResources < requiredResources)
                        || (robberyCountTarget != null && robberyCount < robberyCountTarget)
                        || (minLevel != null && robberyCount > 0))
                        return BattleQuestResultType.False;

                return BattleQuestResultType.True;
            }
            return BattleQuestResultType.NonBattle;
        }
        #endregion
    }
}
