/*
 * Runs a seven-step tutorial popup sequence for the global mission form. Each step replaces the
 * inherited Parameters with a new PopupParams, then notifies the shared wizard UImanager, asks the
 * wizard to redraw its popup, or does both. SetWizardStep stores Step and dispatches through
 * ScheduleStep, and Refresh re-runs that same dispatch for the current step. The tutorial ends
 * through DisableWizard, which resets the state and raises OnFinished, when another form opens,
 * sector or global map mode is entered, or the mission form closes. Two steps carry callbacks:
 * info-continue jumps to the progress step, and radar finishes the wizard.
 */
using Assets.ViewModel.Common.Navigation;
using Assets.Model.Gameplay;
using Assets.Model.Common.Localization;
using System;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
	public class GlobalMissionsWizard: BaseWizardContext
	{
		public GlobalMissionsWizard()
		{
			// Only GlobalMissionForm may be open while the tutorial runs; RefreshByFormsState
			// disables the wizard as soon as any other form opens.
			ExpectedForm = FormType.GlobalMissionForm;
			Step = WizardStep.None;
			PrevStep = WizardStep.None;
		}

		protected override void Refresh( UserReadContext user )
		{
			// Redraws whatever step is current; with Step at None no case matches, so no popup is
			// built.
			ScheduleStep();
		}

		protected override void RefreshBySectorState(bool mode)
		{
			// Only entering the mode (true) ends the tutorial; a false value is ignored here and
			// in RefreshByGlobalMapState.
			if( mode )
				DisableWizard();
		}

		protected override void RefreshByGlobalMapState(bool mode)
		{
			if( mode )
				DisableWizard();
		}

		public override void SetWizardInitialStep()
		{
			// Shows the info popup directly without changing Step, so a later Refresh dispatches
			// on whatever Step already holds.
			SetGlobalMissionInfoStep();
		}

		protected override void RefreshByFormsState(IFormState state)
		{
			// Opening a different form ends the tutorial, while closing one falls through to the
			// switch, which only reacts to the mission form.
			if( state.IsOpened && (state.Type != ExpectedForm) )
			{
				DisableWizard();
				return;
			}

			switch( state.Type )
			{
				case FormType.GlobalMissionForm:
					if( state.IsOpened )
						LastOpenedForm = FormType.GlobalMissionForm;
					else 
					{
						// Closing the mission form finishes the tutorial before the close is
						// recorded in LastClosedForm.
						DisableWizard();
						LastClosedForm = FormType.GlobalMissionForm;
					}
					break;
			}
		}

		public override void RefreshWizard()
		{
			// Only flags the context as dirty; no popup is rebuilt in this call.
			MarkAsDirty();
		}

		public override sealed void ResetWizard()
		{
			// With ExpectedForm at None after a reset, any form that opens afterwards makes
			// RefreshByFormsState call DisableWizard again.
			ExpectedForm = FormType.None ;
			Step = WizardStep.None;
			PrevStep = WizardStep.None;
		}

		private void DisableWizard()
		{
			// The reset happens before OnFinished, so listeners already see Step and ExpectedForm
			// at None.
			ResetWizard();
			if( OnFinished != null )
				OnFinished();
		}

		public override void SetWizardStep(WizardStep step)
		{
			// Step must be stored first because ScheduleStep switches on it; None or an unlisted
			// step leaves Parameters unchanged.
			Step = step;
			ScheduleStep();
		}

		private void ScheduleStep()
		{
			switch( Step )
			{
				case WizardStep.GlobalMissionInfo:
					SetGlobalMissionInfoStep();
					break;
				case WizardStep.GlobalMissionTime:
					SetGlobalMissionTimeStep();
					break;
				case WizardStep.GlobalMissionInfoContimue:
					SetGlobalMissionInfoContimueStep();
					break;
				case WizardStep.GlobalMissionProgress:
					SetGlobalMissionProgressStep();
					break;
				case WizardStep.GlobalMissionTrophies:
					SetGlobalMissionCurrentTrophiesStep();
					break;
				case WizardStep.GlobalMissionRadar:
					SetGlobalMissionRadarStep();
					break;
				case WizardStep.GlobalMissionOutro:
					SetGlobalMissionOutroStep();
					break;
			}
		}

		private void SetGlobalMissionInfoStep()
		{
			// This step only asks the wizard to redraw the popup and does not tell UImanager about
			// the step.
			Parameters = new PopupParams
			{
				ShowFullShade = true,
				ShowClickableBlocker = true,
				ShowAssistanAfterContinue = true,
				ShowFullShadeAfterContinue = true,
				ShowAssistant = true,
				ShowNextButton = true,
				NeedPlaySound = true,
				Text = Localizer.Instance.Localize( "controls-wizardPopup-globalMissionIntro" ),
			};

			AppViewModel.MainScene.Context.Wizard.RefreshPopup();
		}

		private void SetGlobalMissionTimeStep()
		{
			Parameters = new PopupParams
			{
				ShadeUi = true,
				ShowFullShade = true,
				ShowClickableBlocker = true,
				EnableClickableBlockerAfterContinue = true,
				ShowAssistant = true,
				ShowNextButton = true,
				ShowNextButton2 = true,
				NeedPlaySound = true,
				Text = Localizer.Instance.Localize( "controls-wizardPopup-globalMissionTime" ),
			};

			// Hands the step to the UI manager, which is not asked to redraw the popup here.
			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep( WizardStep.GlobalMissionTime );
		}

		private void SetGlobalMissionInfoContimueStep()
		{
			Parameters = new PopupParams
				{
					WizardCallback = ()=> { SetWizardStep(WizardStep.GlobalMissionProgress);},
					EnableSelectionArea = true,
					ShowNavigation = true,
					NavArrowType = ViewModel.Popups.WizardPopupContext.ArrowType.Top,
					Text = String.Empty,
				};
			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep( WizardStep.GlobalMissionInfoContimue );     
		}

		private void SetGlobalMissionProgressStep()
		{
			Parameters = new PopupParams
				{
					ShadeUi = true,
					ShowFullShade = true,
					ShowClickableBlocker = true,
					EnableClickableBlockerAfterContinue = true,
					ShowAssistant = true,
					ShowNextButton = true,
					ShowNextButton2 = true,
					NeedPlaySound = true,
                    Text = Localizer.Instance.Localize( "controls-wizardPopup-globalMissionProgress" ),
				};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep( WizardStep.GlobalMissionProgress );
		}

		private void SetGlobalMissionCurrentTrophiesStep()
		{
			Parameters = new PopupParams
				{
					ShadeUi = true,
					ShowFullShade = true,
					ShowClickableBlocker = true,
					EnableClickableBlockerAfterContinue = true,
					ShowAssistant = true,
					ShowNextButton = true,
					ShowNextButton2 = true,
					NeedPlaySound = true,
                    Text = Localizer.Instance.Localize( "controls-wizardPopup-globalMissionTrophies" ),
				};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep( WizardStep.GlobalMissionTrophies );
		}

		private void SetGlobalMissionOutroStep()
		{
			Parameters = new PopupParams
				{
					ShowFullShade = true,
					ShowClickableBlocker = true,
					ShowAssistanAfterContinue = true,
					ShowFullShadeAfterContinue = true,
					ShowAssistant = true,
					ShowNextButton = true,
					NeedPlaySound = true,
                    Text = Localizer.Instance.Localize( "controls-wizardPopup-globalMissionOutro" ),
				};

			// The outro both notifies the UI manager and forces a popup redraw, unlike the other
			// steps, which do only one of the two.
			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep( WizardStep.GlobalMissionOutro );
			AppViewModel.MainScene.Context.Wizard.RefreshPopup();
		}

		private void SetGlobalMissionRadarStep()
		{
			Parameters = new PopupParams
				{
					WizardCallback = () => { DisableWizard(); },
					ShowFullShade = true,
					ShowClickableBlocker = true,
					EnableSelectionArea = true,
					ShowNavigation = true,
					ShowAssistant = true,
					ShowNextButton = true,
					NavArrowType = ViewModel.Popups.WizardPopupContext.ArrowType.Top,
					NeedPlaySound = true,
                    Text = Localizer.Instance.Localize( "controls-wizardPopup-globalMissionToRadar" ),
				};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep( WizardStep.GlobalMissionRadar );
		}
    }
}
