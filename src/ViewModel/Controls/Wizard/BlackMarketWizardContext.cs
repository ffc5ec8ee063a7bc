/*
 * Guides the player through a black-market quest as a sequence of wizard steps. SetQuestState
 * starts at the quest info step, or ends at once if the quest is already completed.
 * SetWizardInitialStep moves to sector navigation and lets only the black-market form open next.
 * Form, sector and global-map events from the base either advance the step or end the wizard
 * through DisableWizard. ScheduleStep turns the current step into popup parameters and a call to
 * the wizard UI.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Controls.Wizard
{
    public class BlackMarketWizardContext : BaseWizardContext
    {
        public BlackMarketWizardContext()
        {
            // Before the initial step, the quest info form is the only form that may open without
            // ending the wizard.
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        public override void SetQuestState(UserRef<QuestState> state)
        {
            // A completed quest ends the wizard before State is stored, so State keeps its earlier
            // value.
            if (GetQuestState(state).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            State = state;
            TypeId = -1;
            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // On completion only the step changes. It is shown later by RefreshBySectorState, once
            // no form chain is open.
            if (!State.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                Step = WizardStep.SectorNavigationQuests;
                return;
            }

            // The black-market step is not rescheduled on model changes, so its popup is not
            // rebuilt on each refresh.
            if (Step == WizardStep.BlackMarketForm) return;
            ScheduleStep();
        }

        protected override void RefreshBySectorState(Boolean mode)
        {
            // With no form chain open, the quests pointer is shown, the black-market navigation
            // step is kept, and any other step ends the wizard.
            if (mode)
            {
                if (Step == WizardStep.SectorNavigationQuests)
                    SetWizardStep(Step);
                else if (Step != WizardStep.SectorNavigationBlackMarket)
                    DisableWizard();
            }
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            // Opening any form other than ExpectedForm ends the wizard. Closing events always pass
            // this check.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }

            switch (state.Type)
            {
                case FormType.BlackMarketForm:
                    if (state.IsOpened)
                    {
                        SetWizardStep(WizardStep.BlackMarketForm);
                        LastOpenedForm = FormType.BlackMarketForm;
                    }
                    else
                        LastClosedForm = FormType.BlackMarketForm;
                    break;
                case FormType.QuestsForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestsForm;
                    else
                        LastClosedForm = FormType.QuestsForm;
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestInfoForm;
                    else
                    {
                        // Closing quest info keeps the wizard only on the black-market navigation
                        // step, which SetWizardInitialStep sets. The popup is refreshed, and
                        // MarkAsDirty queues a Refresh that reschedules that step.
                        if (Step == WizardStep.SectorNavigationBlackMarket)
                        {
                            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                            MarkAsDirty();
                            LastClosedForm = FormType.QuestInfoForm;
                        }
                        else
                        {
                            DisableWizard();
                        }
                    }
                    break;
            }
        }

        protected override void RefreshByGlobalMapState(Boolean mode)
        {
            // True means the sector is no longer active, which ends the wizard.
            if (mode)
                DisableWizard();
        }

        /// <summary>
        /// Resets ExpectedForm for the next run but leaves Step unchanged, then calls OnFinished if
        /// a handler is attached.
        /// </summary>
        private void DisableWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;

            if (OnFinished != null)
                OnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        public override void SetWizardInitialStep()
        {
            Parameters = new PopupParams {Text = String.Empty};
            ExpectedForm = FormType.BlackMarketForm;
            Step = WizardStep.SectorNavigationBlackMarket;
        }

        /// <summary>
        /// Each step builds fresh Parameters before notifying the UI, so the UI reads values meant
        /// for the current step. Steps with no case, such as None, do nothing.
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
                case WizardStep.SectorNavigationBlackMarket:
                    SetSectorNavigationBlackMarketStep();
                    break;
                case WizardStep.BlackMarketForm:
                    SetBlackMarketFormStep();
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

        private void SetSectorNavigationBlackMarketStep()
        {
            Parameters = new PopupParams
                {
                    ShowNavigation = true,
                    NavArrowType = WizardPopupContext.ArrowType.Top,
                    Text = String.Empty
                };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationBlackMarket);
        }

        private void SetBlackMarketFormStep()
        {
            // Unlike the navigation steps, this one shows the assistant with localized text over a
            // full shade. It only refreshes the popup and does not call UImanager.SetStep.
            Parameters = new PopupParams
                {
                    ShowClickableBlocker2 = true,
                    ShowFullShade = true,
                    ShowAssistant = true,
                    ShowCloseButton = true,
                    NeedPlaySound = true,
                    Text = Localizer.Instance.Localize("controls-wizardPopup-blackMarketInfo")
                };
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
