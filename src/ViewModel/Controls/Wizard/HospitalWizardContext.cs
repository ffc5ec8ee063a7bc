/*
 * Walks the player to the hospital building in the sector, then shows two informational popups.
 * SetWizardInitialStep sets the step to SectorBuilding and expects HospitalForm. When that step is
 * scheduled, the sector view moves to the first building returned by GetBuildings(152, 0), if
 * there is one. The Hospital and HospitalUpgradeInfo steps only build popup parameters and redraw.
 * Entering the global map, or sector mode at any step other than SectorBuilding, ends the wizard
 * through DisableWizard, which clears ExpectedForm and raises OnFinished.
 */
using Assets.ViewModel.Common.Navigation;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.ViewModel.Common;
using Assets.Model.Common.Localization;
using System.Linq;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
	public class HospitalWizardContext: BaseWizardContext
	{
		public HospitalWizardContext()
		{
			Step = WizardStep.None;
			PrevStep = WizardStep.None;
		}

		protected override void Refresh( UserReadContext user )
		{
			ScheduleStep();
		}

		protected override void RefreshBySectorState(bool mode)
		{
			// At SectorBuilding the wizard survives entering sector mode, since that step is the
			// one that moves the view to the building.
			if( mode && Step != WizardStep.SectorBuilding )
				DisableWizard();
		}

		protected override void RefreshByGlobalMapState(bool mode)
		{
			if( mode )
				DisableWizard();
		}

		public override void RefreshWizard()
		{
			MarkAsDirty();
		}

		private void DisableWizard()
		{
			ExpectedForm = FormType.None;
			if( OnFinished != null )
				OnFinished();
		}

		public override void SetWizardStep(WizardStep step)
		{
			Step = step;
			ScheduleStep();
		}

		public override void SetWizardInitialStep()
		{
			Parameters = new PopupParams
				{
					Text = string.Empty,
				};

			ExpectedForm = FormType.HospitalForm;
			Step = WizardStep.SectorBuilding;
		}

		private void ScheduleStep()
		{
			switch( Step )
			{
				case WizardStep.SectorBuilding:
					SetSectorStep();
					break;
				case WizardStep.Hospital:
					SetHospitalStep();
					break;
				case WizardStep.HospitalUpgradeInfo:
					SetHospitalUpgradeInfoStep();
					break;
			}
		}

		private void SetSectorStep()
		{
			Parameters = new PopupParams
				{
					Text = string.Empty,
				};

			AppViewModel.MainScene.Context.Wizard.RefreshPopup();

			Model.Gameplay.Common.SceneObjects.SceneObject sceneBuilding; 
			// The read context is disposed before the move, so only the building reference is used
			// outside the using block.
			using (var user = AppModel.ReadUser())
			{
				sceneBuilding = user.Sector.GetBuildings(152, 0)
									.FirstOrDefault();		
			}

			// If no matching building exists, the step leaves an empty popup and the view does not
			// move.
			if( sceneBuilding != null )
				AppViewModel.MainScene.Context.Sector.MoveToBuilding(sceneBuilding.Id);
		}
							
		private void SetHospitalStep()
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
					Text = Localizer.Instance.Localize( "controls-wizardPopup-hospital" ),
				};

			AppViewModel.MainScene.Context.Wizard.RefreshPopup( );
		}

		private void SetHospitalUpgradeInfoStep()
		{
			// The last step shows a close button instead of Next and uses the second clickable
			// blocker; nothing here advances to a further step.
			Parameters = new PopupParams
				{
					ShowFullShade = true,
					ShowClickableBlocker2 = true,
					ShowAssistant = true,
					ShowCloseButton = true,
					NeedPlaySound = true,
					Text = Localizer.Instance.Localize( "controls-wizardPopup-hospitalUpgradeInfo" ),
				};

			AppViewModel.MainScene.Context.Wizard.RefreshPopup( );
		}
    }
}
