/*
 * Drives the black-market walk-through as a small state machine over Step. SetQuestState or
 * SetWizardInitialStep picks the start. Quest-state refreshes, form opens and closes, and
 * form-chain changes then move Step along. ScheduleStep turns the current Step into popup
 * parameters plus either a UImanager step or a popup refresh. ExpectedForm names the only form
 * allowed to open next. Opening any other form, leaving the sector, or closing quest info outside
 * the black-market navigation step ends the wizard through DisableWizard.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Controls.Wizard;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class BlackMarketWizardContext : BaseWizardContext
    {
        public BlackMarketWizardContext()
        {
            // Starting with QuestInfoForm means quest info is the first form that may open without
            // ending the wizard.
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        public override void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {
            RefState = state;
            // A quest that is already complete ends the wizard at once, and Step stays unchanged.
            if (GetQuestState(user).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // With no quest ref assigned, the completion check is skipped. When the quest is
            // complete, Step only moves to SectorNavigationQuests here; that step is shown when
            // RefreshBySectorState next gets true.
            if (!RefState.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                Step = WizardStep.SectorNavigationQuests;
                return;
            }

            // The black-market popup was already shown when that form opened, so a refresh does
            // not rebuild it.
            if (Step == WizardStep.BlackMarketForm)
            {
                return;
            }

            ScheduleStep();
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // True means no form chain is open. SectorNavigationQuests is then shown, the
            // black-market navigation step is kept as it is, and any other step ends the wizard.
            if (mode)
            {
                if (Step == WizardStep.SectorNavigationQuests)
                {
                    SetWizardStep(Step);
                }
                else
                {
                    if (Step != WizardStep.SectorNavigationBlackMarket)
                    {
                        DisableWizard();
                    }
                }
            }
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            if (state.IsOpened)
            {
                // Any opened form other than ExpectedForm ends the wizard before the bookkeeping
                // below. For example, a black-market form opening while ExpectedForm is still
                // QuestInfoForm stops the wizard.
                if (state.Type != ExpectedForm)
                {
                    DisableWizard();
                    return;
                }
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
                    {
                        LastClosedForm = FormType.BlackMarketForm;
                    }

                    break;
                case FormType.QuestsForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.QuestsForm;
                    }
                    else
                    {
                        LastClosedForm = FormType.QuestsForm;
                    }

                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.QuestInfoForm;
                    }
                    else
                    {
                        // Closing quest info is allowed only during the black-market navigation
                        // step. Otherwise the wizard ends and LastClosedForm is not recorded.
                        if (Step != WizardStep.SectorNavigationBlackMarket)
                        {
                            DisableWizard();
                            return;
                        }

                        // The popup is closed and the context marked dirty before the close is
                        // recorded.
                        AppViewModel.Wizard.ClosePopup();
                        MarkAsDirty();
                        LastClosedForm = FormType.QuestInfoForm;
                    }

                    break;
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            // True means no sector is active, which ends the wizard.
            if (mode)
            {
               DisableWizard();
            }
        }

        private void DisableWizard()
        {
            // ExpectedForm goes back to its constructor value; Step and Parameters are left as
            // they are.
            ExpectedForm = FormType.QuestInfoForm;
            RaiseOnFinished();
        }

        /// <summary>
        /// This public entry is also used when the black-market form opens and when
        /// SectorNavigationQuests is shown.
        /// </summary>
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        public override void SetWizardInitialStep()
        {
            // Only the parameters and step are prepared here. Nothing reaches the UI until
            // ScheduleStep runs from a refresh or from SetWizardStep.
            Parameters = new PopupParams
                         {
                             Text = string.Empty
                         };

            ExpectedForm = FormType.BlackMarketForm;
            Step = WizardStep.SectorNavigationBlackMarket;
        }

        private void ScheduleStep()
        {
            // A step not listed here, such as None, changes nothing.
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
                Text = string.Empty
            };

            // An arrow at the top with no text.
            AppViewModel.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorNavigationBlackMarketStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationBlackMarket);
        }

        private void SetBlackMarketFormStep()
        {
            // This is the only step with localized text, full shade and the assistant. It
            // refreshes the popup itself rather than setting a UImanager step.
            Parameters = new PopupParams
            {
                ShowClickableBlocker2 = true,
                ShowFullShade = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-blackMarketInfo")
            };

            AppViewModel.Wizard.RefreshPopup();
        }

        private void SetQuestsStep()
        {
            // This navigation step uses a right-hand arrow, unlike the top arrow used by the other
            // two.
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty
            };

            AppViewModel.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }
    }
}
