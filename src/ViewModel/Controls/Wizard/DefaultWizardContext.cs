/*
 * Covers the general case after quest events. Refresh asks only whether any completed quests exist
 * and picks AllTutorialQuestsCompleted when they do and QuestsRewardPointer when they don't. The
 * former step is kept for as long as completed quests remain. Entering the sector or global map,
 * or opening any form other than ExpectedForm, ends the wizard. SetWizardInitialStep takes a
 * quests form state and can end the wizard right away.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Quests;
namespace Assets.ViewModel.Controls.Wizard {
    /// <summary>
    /// Default wizard.
    /// </summary>
    public class DefaultWizardContext : BaseWizardContext {
        public DefaultWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Both quest events are watched, so Refresh re-evaluates on single-quest and bulk
            // changes alike.
            Subscriber.Enable(user.Quests.QuestStateChanged);
            Subscriber.Enable(user.Quests.StatesChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Only whether at least one completed quest exists is passed on.
            CheckCompletedQuests(user.Quests.GetCompletedQuests().AotAny());
        }

        protected override void RefreshBySectorState(bool mode)
        {
            if (mode) {
                DisableWizard();
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode) {
                DisableWizard();
            }
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            if (state.IsOpened && state.Type != ExpectedForm) {
                DisableWizard();
            }
        }

        private void DisableWizard()
        {
            // Ending sets ExpectedForm to None rather than QuestInfoForm, so any form opened
            // afterwards also fails the check.
            ExpectedForm = FormType.None;
            if (OnFinished != null) OnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        /// <summary>
        /// Sets parameters but no Step. It ends the wizard when completed quests exist and the
        /// quests form's selected index is above 3 (4 or more); a null state or one of another type
        /// skips the check.
        /// </summary>
        public override void SetWizardInitialStep(object state)
        {
            Parameters = new PopupParams {
                ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = string.Empty
            };
            ExpectedForm = FormType.None;

            var questsState = state as QuestsContext.State;
            bool hasCompletedQuests;
            using (var readUser = AppModel.ReadUser()) {
                hasCompletedQuests = readUser.Quests.GetCompletedQuests().AotAny();
            }
            if (hasCompletedQuests && questsState != null &&
                questsState.SelectedListItemIndex > 3) {
                DisableWizard();
            }
           
        }
        
        private void CheckCompletedQuests(bool hasCompletedQuests)
        {
            // Trace: at AllTutorialQuestsCompleted, true keeps the step and false ends the wizard.
            // From any other step, true selects AllTutorialQuestsCompleted and false selects
            // QuestsRewardPointer; for example, Step None with no completed quests moves to
            // QuestsRewardPointer.
            if (hasCompletedQuests && Step == WizardStep.AllTutorialQuestsCompleted)
            {
                return;
            }

            if (!hasCompletedQuests && Step == WizardStep.AllTutorialQuestsCompleted)
            {
                DisableWizard();
                return;
            }
            
            SetWizardStep(hasCompletedQuests ? WizardStep.AllTutorialQuestsCompleted : WizardStep.QuestsRewardPointer);
        }

        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.QuestsRewardPointer:
                    SetQuestsRewardPointerStep();
                    break;

                case WizardStep.RecommendedQuest:
                    SetRecommendedQuestStep();
                    break;

                case WizardStep.AllTutorialQuestsCompleted:
                    SetAllTutorialQuestsCompletedStep();
                    break;
            }
        }

        private void SetQuestsRewardPointerStep()
        {
            Parameters = new PopupParams {
                ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = string.Empty
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestsRewardPointer);
        }

        private void SetRecommendedQuestStep()
        {
            // The wizard popup is closed synchronously before the new parameters are set.
            AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
            
            Parameters = new PopupParams { ShowNavigation = true, Text = string.Empty };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.RecommendedQuest);
        }

        private void SetAllTutorialQuestsCompletedStep()
        {
            Parameters = new PopupParams
            {
                ShowClickableBlocker2 = true,
                ShowFullShade = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = Localizer.Instance.Localize("controls-wizardPopup-allTutorialQuestsCompleted")
            };

            // The full-shade assistant message is handed to the UI manager as the
            // QuestsRewardPointer step.
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestsRewardPointer);
        }
    }
}
