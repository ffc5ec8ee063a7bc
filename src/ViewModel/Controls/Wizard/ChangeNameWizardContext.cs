/*
 * Walks the player through renaming. The path runs from the sector avatar to the user info form,
 * then the change-name form, then back to the quests arrow. SetQuestState stores the quest and
 * parks at QuestInfo, and SetWizardInitialStep switches to SectorNavigationAvatar with
 * UserInfoForm expected. Each step method sets popup parameters and, where needed, the next
 * ExpectedForm. RefreshByFormsState advances on expected opens and ends the wizard on out-of-order
 * ones. When QuestStateChanged reports completion, Refresh moves to SectorNavigationQuests and
 * closes the open forms.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Popups;
using UnityEngine;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base;
namespace Assets.ViewModel.Controls.Wizard {
    public class ChangeNameWizardContext : BaseWizardContext {
        public ChangeNameWizardContext()
        {
            ResetWizard();
        }

        public override void SetQuestState(UserRef<QuestState> state)
        {
            // A completed quest ends the wizard immediately and nothing is stored.
            if (GetQuestState(state).StateId == QuestStateId.Completed) {
                DisableWizard();
                return;
            }
            State = state;
            TypeId = -1;
                // The step is only stored; Refresh later runs ScheduleStep, which shows the
                // QuestInfo popup.
                Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // State may still be unset before SetQuestState runs; the quest is then not read and
            // the current step is simply re-applied.
            QuestState state = !State.IsNull ? GetQuestState(user) : null;

            if (!State.IsNull && state.StateId == QuestStateId.Completed) {
                // On completion, Step is set without applying its popup and all forms are closed.
                // RefreshBySectorState applies SectorNavigationQuests once the sector view is
                // entered.
                Step = WizardStep.SectorNavigationQuests;
                AppViewModel.Forms.Close();
            }
            else
            {
                this.ScheduleStep();
            }
        }

        public sealed override void ResetWizard()
        {
            // After a reset only QuestInfoForm may open without ending the wizard. TypeId and the
            // last-form fields keep their values here.
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // In the sector view, SectorNavigationQuests is re-applied, SectorNavigationAvatar is
            // kept without re-applying and any other step ends the wizard. Leaving the sector does
            // nothing.
            if (mode && Step == WizardStep.SectorNavigationQuests)
            {
                this.SetWizardStep(Step);
                return;
            }
            
            if (mode && Step != WizardStep.SectorNavigationQuests && Step != WizardStep.SectorNavigationAvatar) {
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
            // Opens are checked against ExpectedForm, which each step method moves forward, so the
            // forms must open in the order the steps set.
            if (state.IsOpened && state.Type != ExpectedForm) {
                DisableWizard();
                return;
            }
            switch (state.Type)
            {
                case FormType.UserInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.UserInfoForm;
                        // Opening user info advances to UserInfo only while the quest is still
                        // open; SetUserInfoFormStep then expects ChangeNameForm.
                        if (GetQuestState(State).StateId != QuestStateId.Completed) {
                            SetWizardStep(WizardStep.UserInfo);
                        }
                    }
                    else {
                        LastClosedForm = FormType.UserInfoForm;
                        // Closing user info ends the wizard only after the assistant-only step has
                        // been shown.
                        if (Step == WizardStep.PersonalSettingsAssistantOnly) {
                            DisableWizard();
                        }
                    }
                    break;

                case FormType.ChangeNameForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.ChangeNameForm;
                        // UserInfoForm is expected again once the change-name form is open, so
                        // returning to user info passes the out-of-order check.
                        ExpectedForm = FormType.UserInfoForm;
                        this.SetWizardStep(WizardStep.ChangeNameInput);
                    } else {
                        LastClosedForm = FormType.ChangeNameForm;
                    }
                    break;

                case FormType.QuestsForm:
                    if (state.IsOpened) {
                        LastOpenedForm = FormType.QuestsForm;
                    }
                    else { 
                        LastClosedForm = FormType.QuestsForm;
                    }
                    break;

                case FormType.QuestInfoForm:
                    if (state.IsOpened) {
                        LastOpenedForm = FormType.QuestInfoForm;
                    }
                    else {
                        // Closing quest info continues only from SectorNavigationAvatar, the step
                        // SetWizardInitialStep sets. The popup is then refreshed, and the context
                        // is marked dirty before the close is recorded.
                        if (Step != WizardStep.SectorNavigationAvatar) {
                            DisableWizard();
                            return;
                        }

                        AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                        MarkAsDirty();
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;
            }
        }

        private void DisableWizard()
        {
            ResetWizard();
            if (OnFinished != null) OnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        /// <summary>
        /// Prepares the avatar step without applying it; ScheduleStep shows its popup later.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new PopupParams
            {
                Text = string.Empty
            };
            ExpectedForm = FormType.UserInfoForm;
            Step = WizardStep.SectorNavigationAvatar;
        }

        private void ScheduleStep()
        {
            // Steps without a case, such as None, leave the popup as it is.
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;
                case WizardStep.SectorNavigationAvatar:
                    SetSectorNavigationAvatarStep();
                    break;
                case WizardStep.UserInfo:
                    SetUserInfoFormStep();
                    break;
                case WizardStep.ChangeNameInput:
                    SetChangeNameFormStep();
                    break;
                case WizardStep.PersonalSettingsAssistantOnly:
                    SetPersonalSettingsAssistantOnlyStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {
            Parameters = new PopupParams {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }
        
        private void SetSectorNavigationAvatarStep()
        {
            ExpectedForm = FormType.UserInfoForm;
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationAvatar);
        }

        private void SetUserInfoFormStep()
        {
            ExpectedForm = FormType.ChangeNameForm;
            Parameters = new PopupParams
            {
                ShowClickableBlocker = true,
                ShowFullShade = true,
                ShowNavigation = true,
                ShowAssistant = true,
                ShowNextButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-userInfo")
            };
            // The UI manager receives ChangeNameButton, not UserInfo, while Step stays UserInfo.
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.ChangeNameButton);
        }

        private void SetChangeNameFormStep()
        {
            Parameters = new PopupParams
            {
                ShowClickableBlocker = true,
                ShowFullShade = true,
                ShowNavigation = true,
                ShowAssistant = true,
                ShowNextButton = true,
                NeedPlaySound = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = Localizer.Instance.Localize("controls-wizardPopup-changeNameForm")
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.ChangeNameInput);
        }

        private void SetQuestsStep()
        {
            Parameters = new PopupParams {
                ShowNavigation = true, ShowNextButton = true, NavArrowType = WizardPopupContext.ArrowType.Right, Text = string.Empty
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }

        private void SetPersonalSettingsAssistantOnlyStep()
        {
            // This is the only step that refreshes the popup directly instead of handing a step to
            // the UI manager. Closing UserInfoForm while at this step ends the wizard.
            Parameters = new PopupParams
            {
                ShowClickableBlocker2 = true,
                ShowFullShade = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-userInfoAssistantOnly")
            };
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }
    }
}
