/*
 * Guides the player from a quest's info form to the embassy to join an alliance, and back to
 * quests navigation afterwards. ExpectedForm holds the form the current step waits for, and
 * opening any other form ends the wizard. A global-map switch ends it too, and so does a
 * sector-state event with mode true, except during SectorNavigationAlliances or after the info
 * popup. Form events and Refresh move Step through SetWizardStep, and ScheduleStep maps each Step
 * to popup parameters and a UI manager step. When the tracked quest is completed, Refresh jumps to
 * JoinAllianceInfo, and its PrevStep makes the next sector event switch to quests navigation.
 */
#region using
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
#endregion

namespace Assets.ViewModel.Controls.Wizard
{
    public class JoinAllianceWizard : BaseWizardContext
    {
        public JoinAllianceWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }
        /// <summary>
        /// A quest that is already completed ends the wizard at once. Otherwise the quest is
        /// stored, TypeId is set to -1, and Step becomes QuestInfo without scheduling it.
        /// </summary>
        public override void SetQuestState(UserRef<QuestState> state)
        {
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
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        /// <summary>
        /// The IsNull check keeps the quest state from being read when no quest is set. A completed
        /// quest goes to the info step on every refresh.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (!State.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                SetWizardStep(WizardStep.JoinAllianceInfo);
                return;
            }

            // JoinAllianceAssistantOnly is not rescheduled, so its popup is not rebuilt and
            // refreshed on each update.
            if (Step == WizardStep.JoinAllianceAssistantOnly) { return; }

            ScheduleStep();
        }

        /// <summary>
        /// Events with mode false are ignored. After the info popup the wizard switches to quests
        /// navigation and stops expecting a form. In any step other than SectorNavigationAlliances
        /// the wizard ends.
        /// </summary>
        protected override void RefreshBySectorState(bool mode)
        {
            if (!mode) { return; }
            if (PrevStep == WizardStep.JoinAllianceInfo)
            {
                SetWizardStep(WizardStep.SectorNavigationQuests);
                ExpectedForm = FormType.None;
                return;
            }
            if (Step != WizardStep.SectorNavigationAlliances)
            {
                DisableWizard();
            }
        }

        protected override void RefreshByGlobalMapState(bool mode) { if (mode) { DisableWizard(); } }

        /// <summary>
        /// Opening a form other than ExpectedForm ends the wizard. Closing QuestInfoForm ends it
        /// too, except in SectorNavigationAlliances, where the popup is refreshed and the wizard
        /// marked dirty. Opening EmbassyForm in that step moves on to the assistant popup.
        /// </summary>
        protected override void RefreshByFormsState(IFormState state)
        {
            if (state.IsOpened && state.Type != ExpectedForm) { DisableWizard(); return; }
            switch (state.Type)
            {
                case FormType.QuestsForm:
                    if (state.IsOpened) { LastOpenedForm = FormType.QuestsForm; }
                    else { LastClosedForm = FormType.QuestsForm; }
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened) { LastOpenedForm = FormType.QuestInfoForm; }
                    else
                    {
                        if (Step != WizardStep.SectorNavigationAlliances)
                        {
                            DisableWizard();
                            return;
                        }
                        AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                        RefreshWizard();
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;
                case FormType.EmbassyForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.EmbassyForm;
                        if (Step == WizardStep.SectorNavigationAlliances) { SetWizardStep(WizardStep.PreJoinAllianceSelector); }
                        else { DisableWizard(); }
                    }
                    else { LastClosedForm = FormType.EmbassyForm; }
                    break;
            }
        }

        public override void RefreshWizard() { MarkAsDirty(); }

        public sealed override void ResetWizard()
        {
            ExpectedForm = FormType.None;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        /// <summary>
        /// Unlike ResetWizard alone, this also raises OnFinished when a handler is attached.
        /// </summary>
        private void DisableWizard()
        {
            ResetWizard();
            if (OnFinished != null) { OnFinished(); }
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        /// <summary>
        /// Waits for the embassy with an empty popup. ScheduleStep is not called here.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new PopupParams
                             {
                                 Text = string.Empty
                             };
            ExpectedForm = FormType.EmbassyForm;
            Step = WizardStep.SectorNavigationAlliances;
        }
        
        /// <summary>
        /// Steps without a case, such as None, change nothing.
        /// </summary>
        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests: SetQuestsStep(); break;
                case WizardStep.QuestInfo: SetQuestInfoStep(); break;
                case WizardStep.SectorNavigationAlliances: SetSectorNavigationAlliancesStep(); break;
                case WizardStep.JoinAllianceAssistantOnly: SetJoinAllianceAssistantOnlyStep(); break;
                case WizardStep.JoinAllianceSelector: SetJoinAllianceSelectorStep(); break;
                case WizardStep.PreJoinAllianceSelector: SetPreJoinAllianceSelectorStep(); break;
                case WizardStep.AlliancesWrongTab: SetAlliancesWrongTabStep(); break;
                case WizardStep.JoinAllianceInfo: SetJoinAllianceInfoStep(); break;
                case WizardStep.WrongAlliancesSubtab: SetWrongAlliancesSubtabStep(); break;
            }
        }

        private void SetQuestInfoStep()
        {
            Parameters = new PopupParams
                             {
                                 ShowNavigation = true,
                                 NavArrowType = WizardPopupContext.ArrowType.Top,
                                 Text = string.Empty
                             };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorNavigationAlliancesStep()
        {
            Parameters = new PopupParams
                             {
                                 ShowNavigation = true,
                                 NavArrowType = WizardPopupContext.ArrowType.Top,
                                 Text = string.Empty
                             };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationAlliances);
        }

        private void SetJoinAllianceSelectorStep()
        {
            Parameters = new PopupParams
                             {
                                 Text = string.Empty
                             };
            ExpectedForm = FormType.EmbassyForm;
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.JoinAllianceSelector);
        }
        
        /// <summary>
        /// Shows the assistant popup on the same UI manager step as the plain selector, and
        /// refreshes it at once. ExpectedForm stays EmbassyForm.
        /// </summary>
        private void SetPreJoinAllianceSelectorStep()
        {
            Parameters = new PopupParams
            {
                ShowFullShade = true,
                ShowClickableBlocker = true,
                ShowAssistant = true,
                ShowNextButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-seletAcademy")
            };
            ExpectedForm = FormType.EmbassyForm;
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.JoinAllianceSelector);
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }

        private void SetQuestsStep()
        {
            Parameters = new PopupParams
                             {
                                 ShowNavigation = true,
                                 NavArrowType = WizardPopupContext.ArrowType.Right,
                                 Text = string.Empty
                             };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }

        /// <summary>
        /// Sets no UI manager step and refreshes the popup directly. Clearing ExpectedForm means
        /// any form opening ends the wizard.
        /// </summary>
        private void SetJoinAllianceAssistantOnlyStep()
        {
            Parameters = new PopupParams
                             {
                                 ShowFullShade = true,
                                 ShowClickableBlocker2 = true,
                                 ShowAssistant = true,
                                 ShowCloseButton = true,
                                 NeedPlaySound = true,
                                 Text = Localizer.Instance.Localize("controls-wizardPopup-joinAllianceAssistantOnly")
                             };
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
            ExpectedForm = FormType.None;
        }

        private void SetAlliancesWrongTabStep()
        {
            Parameters = new PopupParams
                             {
                                 ShowNavigation = true,
                                 NavArrowType = WizardPopupContext.ArrowType.Left,
                                 Text = string.Empty
                             };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.AlliancesWrongTab);
        }

        /// <summary>
        /// Copies Step into PrevStep, so RefreshBySectorState knows the info popup was shown. With
        /// ExpectedForm cleared, any form opening ends the wizard.
        /// </summary>
        private void SetJoinAllianceInfoStep()
        {
            Parameters = new PopupParams
                             {
                                 ShowFullShade = true,
                                 ShowClickableBlocker2 = true,
                                 ShowAssistant = true,
                                 ShowCloseButton = true,
                                 NeedPlaySound = true,
                                 Text = Localizer.Instance.Localize("controls-wizardPopup-allianceInfo")
                             };
            ExpectedForm = FormType.None;
            PrevStep = Step;
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }

        private void SetWrongAlliancesSubtabStep()
        {
            Parameters = new PopupParams
                             {
                                 ShowNavigation = true,
                                 NavArrowType = WizardPopupContext.ArrowType.Top,
                                 Text = string.Empty
                             };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.WrongAlliancesSubtab);
        }
    }
}
