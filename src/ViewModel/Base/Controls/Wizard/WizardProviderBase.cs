/*
 * Holds the current wizard context and the wizard type stored beside it, and answers questions
 * about them in three ways. The typed properties downcast Current with as. The xxxActive flags
 * combine IsActive with a comparison of the stored type. GetByType checks IsActive and then casts.
 * The instance and the type are two separate fields written by a derived class, so the typed
 * properties and the flags are independent checks: one follows the object's class and the other
 * follows _wType.
 */
using Assets.ViewModel.Controls.Wizard;
namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class WizardProviderBase
    {
        /// <summary>
        /// Stored wizard type. It is written together with _currentWizard when a wizard is set, but
        /// it can also be reset on its own, so it is never derived from the instance.
        /// </summary>
        protected WizardType _wType;
        /// <summary>
        /// The current wizard instance, or null until a wizard has been set.
        /// </summary>
        protected BaseWizardContext _currentWizard;

        public WizardType CurrentType {
            get { return _wType; }
        }

        /// <summary>
        /// Returned whether or not the wizard is enabled.
        /// </summary>
        public BaseWizardContext Current {
            get { return _currentWizard; }
        }

        /// <summary>
        /// True only when a wizard exists and its Enabled flag is set. Every xxxActive flag and
        /// GetByType build on this.
        /// </summary>
        public bool IsActive {
            get { return Current != null && Current.Enabled; }
        }

        /// <summary>
        /// Each typed property below uses as on Current. It returns null when there is no wizard or
        /// the wizard is of another class, and it ignores both Enabled and CurrentType.
        /// </summary>
        public BlackMarketWizardContext BlackMarket {
            get { return Current as BlackMarketWizardContext; }
        }

        public BunkerWizardContext Bunker {
            get { return Current as BunkerWizardContext; }
        }

        public BuyDrawingWizardContext BuyDrawing {
            get { return Current as BuyDrawingWizardContext; }
        }

        public ChangeNameWizardContext ChangeName {
            get { return Current as ChangeNameWizardContext; }
        }

        public CollectResourcesWizardContext CollectResources {
            get { return Current as CollectResourcesWizardContext; }
        }

        public DailyQuestsWizardContext Daily {
            get { return Current as DailyQuestsWizardContext; }
        }
        
        public DefaultWizardContext Default {
            get { return Current as DefaultWizardContext; }
        }

        public GlobalMissionsWizard GlobalMission {
            get { return Current as GlobalMissionsWizard; }
        }

        public HelpWizardContext Help {
            get { return Current as HelpWizardContext; }
        }

        public HospitalWizardContext Hospital {
            get { return Current as HospitalWizardContext; }
        }

        public IntroWizardContext Intro {
            get { return Current as IntroWizardContext; }
        }

        public JoinAllianceWizard JoinAlliance {
            get { return Current as JoinAllianceWizard; }
        }
        
        public MailWizardContext Mail {
            get { return Current as MailWizardContext; }
        }

        public ObeliskWizardContext Obelisk {
            get { return Current as ObeliskWizardContext; }
        }

        public PVPWizard PVP {
            get { return Current as PVPWizard; }
        }

        public RaidLocationWizardContext Raids {
            get { return Current as RaidLocationWizardContext; }
        }

        public RatingsWizardContext Ratings {
            get { return Current as RatingsWizardContext; }
        }

        public ScientificWizardContext Scientific {
            get { return Current as ScientificWizardContext; }
        }

        public SendResourcesWizardContext SendResources {
            get { return Current as SendResourcesWizardContext; }
        }

        public SimpleBuildingWizardContext Building {
            get { return Current as SimpleBuildingWizardContext; }
        }

        public TechElementWizardContext TechElement {
            get { return Current as TechElementWizardContext; }
        }

        public TroopsTrainingWizardContext TroopsTraining {
            get { return Current as TroopsTrainingWizardContext; }
        }

        public VIPWizardContext VIP {
            get { return Current as VIPWizardContext; }
        }

        public ReinforcementsWizardContext Reinforcements {
            get { return Current as ReinforcementsWizardContext; }
        }

        // Get Active

        public bool DefaultActive {
            // Each flag below needs an enabled wizard and a matching stored type. The instance's
            // class is not checked, so the flag follows _wType alone.
            get { return IsActive && CurrentType == WizardType.DefaultWizard; }
        }
        public bool IntroActive {
            get { return IsActive && CurrentType == WizardType.Intro; }
        }
        public bool BuildingActive {
            get { return IsActive && CurrentType == WizardType.SimpleBuilding; }
        }
        public bool ScientificActive {
            get { return IsActive && CurrentType == WizardType.Scientific; }
        }
        /// <summary>
        /// ScientificReport is the type under which a TechElementWizardContext is created, so this
        /// flag pairs with the TechElement property, not with Scientific.
        /// </summary>
        public bool ScientificReportActive {
            get { return IsActive && CurrentType == WizardType.ScientificReport; }
        }
        public bool TroopsActive {
            get { return IsActive && CurrentType == WizardType.Troops; }
        }
        public bool MailActive {
            get { return IsActive && CurrentType == WizardType.Mail; }
        }
        public bool BlackMarketActive {
            get { return IsActive && CurrentType == WizardType.BlackMarket; }
        }
        public bool HospitalActive {
            get { return IsActive && CurrentType == WizardType.Hospital; }
        }
        public bool BunkerActive {
            get { return IsActive && CurrentType == WizardType.Bunker; }
        }
        public bool HelpActive {
            get { return IsActive && CurrentType == WizardType.Help; }
        }
        public bool RaidLocationActive {
            get { return IsActive && CurrentType == WizardType.RaidLocation; }
        }
        /// <summary>
        /// PersonalSettings creates a ChangeNameWizardContext, so this flag pairs with the
        /// ChangeName property.
        /// </summary>
        public bool PersonalSettingActive {
            get { return IsActive && CurrentType == WizardType.PersonalSettings; }
        }
        public bool RatingsActive {
            get { return IsActive && CurrentType == WizardType.Ratings; }
        }

        public bool JoinAllianceActive {
            get { return IsActive && CurrentType == WizardType.JoinAlliance; }
        }

        public bool CollectResourcesActive {
            // ResourceClicker creates a CollectResourcesWizardContext, so this flag pairs with
            // CollectResources.
            get { return IsActive && CurrentType == WizardType.ResourceClicker; }
        }

        /// <summary>
        /// SendResourcesUnit pairs with the SendResources property.
        /// </summary>
        public bool SendResourcesUnitActive {
            get { return IsActive && CurrentType == WizardType.SendResourcesUnit; }
        }

        public bool DailyQuestsActive {
            get { return IsActive && CurrentType == WizardType.DailyQuests; }
        }

        public bool BuyDrawingActive {
            get { return IsActive && CurrentType == WizardType.BuyDrawing; }
        }

        public bool GlobalMissionActive {
            get { return IsActive && CurrentType == WizardType.GlobalMission; }
        }

        public bool PVPActive
        {
            get { return IsActive && CurrentType == WizardType.PVP; }
        }

        public bool VipActive {
            get { return IsActive && CurrentType == WizardType.VIP; }
        }

        public bool ReinforcementsActive {
            get { return IsActive && CurrentType == WizardType.Reinforcements; }
        }

        /// <summary>
        /// MapNavigationWizardContext is reached through GetByType, as no property here casts to
        /// it.
        /// </summary>
        public bool MapNavigationActive {
            get {
                return IsActive && CurrentType == WizardType.MapNavigation;
            }
        }
              
        // Get by type

        public T GetByType<T>() where T: BaseWizardContext
        {
            // Unlike the typed properties, this returns null while the wizard is disabled. For
            // example, a disabled IntroWizardContext gives null from
            // GetByType<IntroWizardContext>() but is still returned by Intro.
            if (!IsActive)
            {
                return null;
            }

            // Still null when the enabled wizard is not a T. CurrentType is not consulted.
            return Current as T;
        }                                                   
    }
}
