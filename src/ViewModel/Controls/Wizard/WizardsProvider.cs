/*
 * Creates a fresh wizard context for a WizardType and records which wizard and type are current.
 * GetWizard builds a new object on every call and keeps no cache, and SetCurrent/ResetCurrentType
 * update the current-wizard fields inherited from WizardProviderBase.
 */
using System;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Controls.Wizard;

namespace Assets.ViewModel.Controls.Wizard {
	public class WizardsProvider : WizardProviderBase {
		public WizardsProvider() {
        }

		/// <summary>
		/// Records the wizard the manager made active, so that Current and the Active flags follow it.
		/// </summary>
		public void SetCurrent(WizardType type, BaseWizardContext wizard) {
			_currentWizard = wizard;
			_wType = type;
		}

		/// <summary>
		/// Clears only the type to WizardType.None; the stored wizard context stays set until the
		/// next SetCurrent.
		/// </summary>
		public void ResetCurrentType() {
			_wType = WizardType.None;
		}

		/// <summary>
		/// Each case returns a new instance of the matching context. PersonalSettings maps to
		/// ChangeNameWizardContext and ScientificReport maps to TechElementWizardContext.
		/// </summary>
		public BaseWizardContext GetWizard(UserReadContext user, WizardType type)
		{
			switch (type)
			{
				case WizardType.Intro:
					return new IntroWizardContext();
				case WizardType.SimpleBuilding:
					return new SimpleBuildingWizardContext();
				case WizardType.Mail:
					return new MailWizardContext();
				case WizardType.BlackMarket:
					return new BlackMarketWizardContext();
				case WizardType.Ratings:
					return new RatingsWizardContext();
				case WizardType.Help:
					return new HelpWizardContext();
				case WizardType.Scientific:
					return new ScientificWizardContext();
				case WizardType.PersonalSettings:
					return new ChangeNameWizardContext();
				case WizardType.Troops:
					return new TroopsTrainingWizardContext();
				case WizardType.Bunker:
					return new BunkerWizardContext();
				case WizardType.Hospital:
					return new HospitalWizardContext();
				case WizardType.Obelisk:
					return new ObeliskWizardContext();
				case WizardType.ScientificReport:
					return new TechElementWizardContext();
				case WizardType.RaidLocation:
					return new RaidLocationWizardContext();
				case WizardType.JoinAlliance:
					return new JoinAllianceWizard();
				case WizardType.SendResourcesUnit:
					return new SendResourcesWizardContext();
				case WizardType.ResourceClicker:
					return new CollectResourcesWizardContext();
				case WizardType.DailyQuests:
					return new DailyQuestsWizardContext();
				case WizardType.DefaultWizard:
					return new DefaultWizardContext();
				case WizardType.BuyDrawing:
					return new BuyDrawingWizardContext();
				case WizardType.GlobalMission:
					return new GlobalMissionsWizard();
				case WizardType.PVP:
					return new PVPWizard();
				case WizardType.VIP:
					return new VIPWizardContext();
				// Any type without a case, such as WizardType.None, throws rather than returning
				// null.
				default:
					throw new ArgumentException("Unknown wizard type");
			}	
		}
		
	}
}
