/*
 * Creates the wizard context for a requested WizardType and makes it current, recording the type
 * with it. Each call replaces the previous context with a new instance, so no step state carries
 * over between wizards. A type without a case, including None, throws ArgumentException and leaves
 * both the context and the type unchanged. ResetCurrentType clears only the stored type, so the
 * typed properties still return the old context while every xxxActive flag becomes false.
 */
using System;
using Assets.Model.Base.Gameplay;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class WizardsProvider : WizardProviderBase
    {
        /// <summary>
        /// The user argument is not read by this method.
        /// </summary>
        public void SetWizard(UserReadContext user, WizardType type)
        {
            switch (type)
            {
                case WizardType.Intro:
                    _currentWizard = new IntroWizardContext();
                    break;

                case WizardType.SimpleBuilding:
                    _currentWizard = new SimpleBuildingWizardContext();
                    break;

                case WizardType.Mail:
                    _currentWizard = new MailWizardContext();
                    break;

                case WizardType.BlackMarket:
                    _currentWizard = new BlackMarketWizardContext();
                    break;

                case WizardType.Ratings:
                    _currentWizard = new RatingsWizardContext();
                    break;

                case WizardType.Help:
                    _currentWizard = new HelpWizardContext();
                    break;

                case WizardType.Scientific:
                    _currentWizard = new ScientificWizardContext();
                    break;

                // PersonalSettings maps to ChangeNameWizardContext, so PersonalSettingActive pairs
                // with the ChangeName property.
                case WizardType.PersonalSettings:
                    _currentWizard = new ChangeNameWizardContext();
                    break;

                case WizardType.Troops:
                    _currentWizard = new TroopsTrainingWizardContext();
                    break;

                case WizardType.Bunker:
                    _currentWizard = new BunkerWizardContext();
                    break;

                case WizardType.Hospital:
                    _currentWizard = new HospitalWizardContext();
                    break;

                // Obelisk gets a context, but the base class has no flag for it. Only the Obelisk
                // property or GetByType finds it.
                case WizardType.Obelisk:
                    _currentWizard = new ObeliskWizardContext();
                    break;

                // ScientificReport maps to TechElementWizardContext, not ScientificWizardContext.
                case WizardType.ScientificReport:
                    _currentWizard = new TechElementWizardContext();
                    break;

                case WizardType.RaidLocation:
                    _currentWizard = new RaidLocationWizardContext();
                    break;

                case WizardType.JoinAlliance:
                    _currentWizard = new JoinAllianceWizard();
                    break;

                case WizardType.SendResourcesUnit:
                    _currentWizard = new SendResourcesWizardContext();
                    break;

                case WizardType.ResourceClicker:
                    _currentWizard = new CollectResourcesWizardContext();
                    break;

                case WizardType.DailyQuests:
                    _currentWizard = new DailyQuestsWizardContext();
                    break;
                case WizardType.DefaultWizard:
                    _currentWizard = new DefaultWizardContext();
                    break;

                case WizardType.BuyDrawing:
                    _currentWizard = new BuyDrawingWizardContext();
                    break;

                case WizardType.GlobalMission:
                    _currentWizard = new GlobalMissionsWizard();
                    break;

                case WizardType.PVP:
                    _currentWizard = new PVPWizard();
                    break;

                case WizardType.VIP:
                    _currentWizard = new VIPWizardContext();
                    break;

                case WizardType.Reinforcements:
                    _currentWizard = new ReinforcementsWizardContext();
                    break;

                case WizardType.MapNavigation:
                    _currentWizard = new MapNavigationWizardContext();
                    break;

                default: throw new ArgumentException("WizardProviderBase: unknown wizard type");
            }
            // Reached only when a case matched, because the default throws first. The new
            // context's Enabled is not touched here, so IsActive depends on the value the context
            // itself holds.
            _wType = type;
        }

        public void ResetCurrentType() {
            // The context is kept, so Current and the typed properties still return it, but every
            // xxxActive flag reads false because none of them compares against None.
            _wType = WizardType.None;
        }
    }
}
