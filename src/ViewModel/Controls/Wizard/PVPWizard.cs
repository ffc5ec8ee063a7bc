/*
 * Runs a scripted PvP introduction as a chain of popup steps: intro, time, continue, progress,
 * trophies, outro and a global map step. ScheduleStep maps the current Step to one setup method,
 * which fills Parameters and updates the wizard UI. Refresh re-applies it on each refresh.
 * Entering the sector or the global map, opening any form other than ExpectedForm, or closing the
 * PvP quest form ends the guide through DisableWizard. DisableWizard first clears ExpectedForm and
 * both steps via ResetWizard.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.ViewModel.Popups;
using System;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
    public class PVPWizard : BaseWizardContext
    {
        #region .ctor

        public PVPWizard()
        {
            ExpectedForm = FormType.GlobalMissionForm;

            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        #endregion

        protected override void Refresh(UserReadContext user)
        {
            // There is no subscription or quest check here; every refresh simply re-applies the
            // popup for the current Step.
            ScheduleStep();
        }

        protected override void RefreshBySectorState(bool mode)
        {
            if (mode)
            {
                DisableWizard();
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if(mode)
            {
                DisableWizard();
            }
        }

        public override void SetWizardInitialStep()
        {
            // Shows the intro popup without setting Step, so a later ScheduleStep follows whatever
            // Step already holds.
            SetPVPIntrooStep();
        }

        protected override void RefreshByFormsState(Common.Navigation.IFormState state)
        {
            if (state.IsOpened)
            {
                // With ExpectedForm at GlobalMissionForm from the constructor, any other opened
                // form ends the guide before the switch below runs.
                if (state.Type != ExpectedForm)
                {
                    DisableWizard();
                    return;
                }
            }

            switch (state.Type)
            {
                case FormType.PvpQuestForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.PvpQuestForm;
                        }
                        else
                        {
                            // Closing the PvP quest form always ends the guide; LastClosedForm is
                            // written after the reset.
                            DisableWizard();

                            LastClosedForm = FormType.PvpQuestForm;
                        }
                    }
                    break;

            }
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        /// <summary>
        /// Sealed, so derived classes cannot change it. Clearing ExpectedForm, Step and PrevStep
        /// means ScheduleStep afterwards matches no case and shows nothing.
        /// </summary>
        public sealed override void ResetWizard()
        {
            ExpectedForm = FormType.None;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        private void DisableWizard()
        {
            // The reset runs before OnFinished, so OnFinished handlers already see Step as None.
            ResetWizard();

            if (OnFinished != null)
                OnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        private void ScheduleStep()
        {
            // Only the Continue and GlobalMap steps carry a callback that moves on by itself. A
            // Step outside these seven cases, including None after a reset, shows nothing.
            switch (Step)
            {
                case WizardStep.PVPIntro:
                    SetPVPIntrooStep();
                    break;
                case WizardStep.PVPTime:
                    SetPVPTimeStep();
                    break;
                case WizardStep.PVPContinue:
                    SetPVPContinueStep();
                    break;
                case WizardStep.PVPProgress:
                    SetPVPProgressStep();
                    break;
                case WizardStep.PVPTrophies:
                    SetPVPTrophiesStep();
                    break;
                case WizardStep.PVPOutro:
                    SetPVPOutroStep();
                    break;
                case WizardStep.PVPGlobalMap:
                    SetPVPGlobalMapStep();
                    break;
            }
        }

        private void SetPVPIntrooStep()
        {
            // The intro refreshes the popup directly and sets no UImanager step, unlike the later
            // steps; it also turns on the AfterContinue flags for the assistant and full shade.
            Parameters = new PopupParams()
            {
                ShowFullShade = true,
                ShowClickableBlocker = true,
                ShowAssistanAfterContinue = true,
                ShowFullShadeAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-pvpIntro"),
            };
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }

        private void SetPVPTimeStep()
        {
            // Time, progress and trophies share one layout: shaded UI, a second next button, and a
            // blocker enabled after continuing. Only the text and the UImanager step differ.
            Parameters = new PopupParams()
            {
                ShadeUi = true,
                ShowFullShade = true, 
                ShowClickableBlocker = true,
                EnableClickableBlockerAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true,
                ShowNextButton2 = true,
                NeedPlaySound = true,


                Text = Localizer.Instance.Localize("controls-wizardPopup-pvpTime"),
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.PVPTime);
        }

        private void SetPVPContinueStep()
        {
            // A click in the selection area moves straight to the progress step.
            Parameters = new PopupParams()
            {
                WizardCallback = () =>
                {
                    SetWizardStep(WizardStep.PVPProgress);
                },
                EnableSelectionArea = true,
                ShowNavigation = true,

                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty,
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.PVPContinue);
        }

        private void SetPVPProgressStep()
        {
            Parameters = new PopupParams()
            {
                ShadeUi = true,
                ShowFullShade = true,
                ShowClickableBlocker = true,
                EnableClickableBlockerAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true,
                ShowNextButton2 = true,
                NeedPlaySound = true,


                Text = Localizer.Instance.Localize("controls-wizardPopup-pvpProgress"),
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.PVPProgress);
        }

        private void SetPVPTrophiesStep()
        {
            Parameters = new PopupParams()
            {
                ShadeUi = true,

                ShowFullShade = true,
                ShowClickableBlocker = true,
                EnableClickableBlockerAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true,
                ShowNextButton2  = true,
                NeedPlaySound = true,


                Text = Localizer.Instance.Localize("controls-wizardPopup-pvpTrophies"),
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.PVPTrophies);
        }

        private void SetPVPOutroStep()
        {
            Parameters = new PopupParams()
            {
                ShowFullShade = true,
                ShowClickableBlocker = true,
                ShowAssistanAfterContinue = true,
                ShowFullShadeAfterContinue = true,
                ShowAssistant = true,
                ShowNextButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-pvpOutro"),
            };
            // The outro both sets its UImanager step and refreshes the popup.
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.PVPOutro);
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }

        private void SetPVPGlobalMapStep()
        {
            Parameters = new PopupParams()
            {
                WizardCallback = () =>
                {
                    // Clicking the highlighted area on the global map step finishes the guide.
                    DisableWizard();
                },
                ShowFullShade = true,
                ShowClickableBlocker = true,
                EnableSelectionArea = true,
                ShowNavigation = true,
                ShowAssistant = true,
                ShowNextButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-pvpGlobalMap"),
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.PVPGlobalMap);
        }
    }
}
