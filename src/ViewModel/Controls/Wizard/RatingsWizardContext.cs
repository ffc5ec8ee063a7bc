/*
 * Drives a wizard popup that leads the player from a quest's info form to the ratings form, using
 * BaseWizardContext's hooks. SetQuestState accepts only an unfinished quest and starts at
 * QuestInfo. SetWizardStep stores Step, and ScheduleStep turns it into popup Parameters, then
 * either hands the step to the shared UImanager or refreshes the popup. ExpectedForm names the one
 * form that may open next. Opening any other form, entering the global map, or closing quest info
 * outside SectorNavigationRatings calls DisableWizard, which resets ExpectedForm and raises
 * OnFinished.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Popups;
using System;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
    public class RatingsWizardContext : BaseWizardContext
    {
        /// <summary>
        /// Starts idle with no step, and QuestInfoForm as the only form that may open without
        /// ending the wizard.
        /// </summary>
        public RatingsWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        public override void SetQuestState(UserRef<QuestState> state)
        {
            // A quest that is already Completed ends the wizard at once, and State is left as it
            // was.
            if (GetQuestState(state).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            State = state;
            // TypeId is -1 here, whereas ScientificWizardContext stores a technology SotId in it.
            TypeId = -1;
            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Once the tracked quest is completed, the RatingsForm step is scheduled first. Step
            // is then set to SectorNavigationQuests without scheduling, so the next sector-mode
            // refresh shows the quests arrow. Otherwise the current step is applied again.
            if (!State.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                SetWizardStep(WizardStep.RatingsForm);
                Step = WizardStep.SectorNavigationQuests;
            }
            else
                ScheduleStep();
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // Only entering sector mode while Step is SectorNavigationQuests re-runs that step;
            // every other case ignores the sector change.
            if (mode && Step == WizardStep.SectorNavigationQuests)
                SetWizardStep(Step);
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
                DisableWizard();
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            // Only openings are checked against ExpectedForm; close events always reach the switch
            // below.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }

            switch (state.Type)
            {
                case FormType.RatingsForm:
                    if (state.IsOpened)
                    {
                        // While the ratings form is open, the wizard popup is closed
                        // synchronously.
                        AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
                        LastOpenedForm = FormType.RatingsForm;
                    }
                    else
                        LastClosedForm = FormType.RatingsForm;
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestInfoForm;
                    else
                    {
                        // Closing quest info continues the flow only when Step is
                        // SectorNavigationRatings, as SetWizardInitialStep sets it; any other step
                        // ends the wizard.
                        if (Step != WizardStep.SectorNavigationRatings)
                        {
                            DisableWizard();
                            return;
                        }

                        // From here on, RatingsForm is the only form that may open; the popup is
                        // refreshed and MarkAsDirty is called.
                        ExpectedForm = FormType.RatingsForm;
                        AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                        MarkAsDirty();

                        LastClosedForm = FormType.QuestInfoForm;
                    }

                    break;
            }
        }

        private void DisableWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            if (OnFinished != null) OnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        public override void SetWizardInitialStep()
        {
            // Prepares the sector part with empty text, RatingsForm expected and Step at
            // SectorNavigationRatings, but does not schedule that step.
            Parameters = new PopupParams { Text = String.Empty };
            ExpectedForm = FormType.RatingsForm;
            Step = WizardStep.SectorNavigationRatings;
        }

        /// <summary>
        /// Steps with no case here, such as None, leave Parameters and the UI untouched.
        /// </summary>
        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;
                case WizardStep.SectorNavigationRatings:
                    SetSectorNavigationRatingsStep();
                    break;
                case WizardStep.RatingsForm:
                    SetRatingsFormStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = String.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorNavigationRatingsStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = String.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationRatings);
        }

        private void SetRatingsFormStep()
        {
            Parameters = new PopupParams
            {
                Text = String.Empty
            };

            // This step shows no navigation arrow, and it refreshes the popup instead of handing
            // the step to UImanager.
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }

        private void SetQuestsStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = String.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }
    }
}
