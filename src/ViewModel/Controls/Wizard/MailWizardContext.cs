/*
 * Guides the player from a quest's info form into the mail form, and after the quest completes,
 * back to the quests entry in the sector. Quest-state changes arrive in Refresh through the
 * subscription made in Subscribe, and screen changes arrive in the RefreshBy* overrides. Each
 * handler moves Step, and ScheduleStep turns Step into popup parameters and a UImanager step.
 * Step, ExpectedForm and the LastOpenedForm/LastClosedForm pair are the state these handlers
 * share. An unexpected screen ends the guide through DisableWizard, which raises OnFinished.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Popups;
using System;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
    public class MailWizardContext : BaseWizardContext
    {
        #region .ctor

        public MailWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;

            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        #endregion

        public override void SetQuestState(UserRef<QuestState> state)
        {
            // An already completed quest ends the guide at once, and State is left as it was.
            if (GetQuestState(state).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            State = state;
            TypeId = -1;

            // Only Step is set here; the matching popup is applied when Refresh later runs
            // ScheduleStep.
            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Once the tracked quest is completed, the guide switches to pointing at the sector's
            // quests entry. The popup is closed now, and the step itself is applied by
            // RefreshBySectorState when the sector is shown.
            if (!State.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                Step = WizardStep.SectorNavigationQuests;
                AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
            }
            else
                ScheduleStep();
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // Leaving the sector, or a disabled wizard, changes nothing.
            if (!mode || !Enabled)
                return;

            if (Step == WizardStep.SectorNavigationQuests)
            {
                SetWizardStep(Step);
                ExpectedForm = FormType.None;
            }
            // Entering the sector on any other step ends the guide; for example, a sector shown
            // during QuestInfo disables it.
            if (Step != WizardStep.SectorNavigationQuests && Step != WizardStep.SectorNavigationMail)
            {
                DisableWizard();
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
            {
                DisableWizard();
            }
        }

        protected override void RefreshByFormsState(Common.Navigation.IFormState state)
        {
            if(state.IsOpened)
            {
                // Besides ExpectedForm, the mail dialog, black list and friends forms may open
                // without ending the guide. After the quests step sets ExpectedForm to None, only
                // these three forms pass this check.
                if (state.Type != ExpectedForm && state.Type != FormType.MailDialogForm && state.Type != FormType.MailBlackListForm && state.Type != FormType.MailFriendsForm)
                {
                    DisableWizard();
                    return;
                }
            }

            switch (state.Type)
            {
                case FormType.MailForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.MailForm;

                            // The mail tab step starts only when mail opens after the quest info
                            // form was last closed, which the SectorNavigationMail branch below
                            // records.
                            if (LastClosedForm == FormType.QuestInfoForm)
                            {
                                SetWizardStep(WizardStep.MailTab);
                            }
                        }
                        else
                        {
                            LastClosedForm = FormType.MailForm;

                            // Closing mail before the quest is completed ends the guide; after
                            // completion the guide stays alive for the quests step.
                            if (GetQuestState(State).StateId != QuestStateId.Completed)
                            {
                                DisableWizard();
                            }
                        }
                    }
                    break;
                case FormType.QuestsForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.QuestsForm;
                        }
                        else
                        {
                            LastClosedForm = FormType.QuestsForm;
                        }
                    }
                    break;
                case FormType.QuestInfoForm:
                    {
                        if(state.IsOpened)
                        {
                            LastOpenedForm = FormType.QuestInfoForm;
                        }
                        else
                        {
                            // Closing quest info ends the guide unless Step is
                            // SectorNavigationMail. The early return leaves LastClosedForm as it
                            // was.
                            if (Step != WizardStep.SectorNavigationMail)
                            {
                                DisableWizard();
                                return;
                            }

                            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                            RefreshWizard();

                            // Recorded after the refresh, so the next MailForm opening moves to
                            // MailTab.
                            LastClosedForm = FormType.QuestInfoForm;
                        }
                    }
                    break;
            }
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        private void DisableWizard()
        {
            // Only ExpectedForm is reset; Step keeps its value.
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
            // Starts on SectorNavigationMail, expecting the mail form, with an empty-text popup;
            // no UImanager step is set here.
            Parameters = new PopupParams() { Text = string.Empty };
            ExpectedForm = FormType.MailForm;

            Step = WizardStep.SectorNavigationMail;
        }

        private void ScheduleStep()
        {
            // Steps without a case, such as None, leave Parameters and the UI unchanged.
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;
                case WizardStep.SectorNavigationMail:
                    SetSectorNavigationMailStep();
                    break;
                case WizardStep.MailTab:
                    SetMailFormStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {
            // QuestInfo and SectorNavigationMail use the same top-arrow navigation popup with no
            // text and differ only in the UImanager step.
            Parameters = new PopupParams()
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty,
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorNavigationMailStep()
        {
            Parameters = new PopupParams()
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty,
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationMail);
        }

        private void SetMailFormStep()
        {
            // The mail tab and quests steps point with a right arrow instead.
            Parameters = new PopupParams()
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty,
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.MailTab);
        }

        private void SetQuestsStep()
        {
            Parameters = new PopupParams()
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty,
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }
    }
}
