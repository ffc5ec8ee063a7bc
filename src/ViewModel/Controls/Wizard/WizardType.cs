/*
 * Wizard kinds numbered 0 to 27 without gaps, each given explicitly so that reordering members
 * changes no stored number; Intro, 0, is the default.
 */
namespace Assets.ViewModel.Controls.Wizard
{
    public enum WizardType
    {
        Intro = 0,
        GlobalMapOperations = 1,
        Scientific = 2,
        Troops = 3,
        SimpleBuilding = 4,
        Mail = 5,
        ScientificReport = 6,
        Ratings = 7,
        BlackMarket = 8,
        Hospital = 9,
        PersonalSettings = 10,
        JoinAlliance = 11,
        Help = 12,
        FAQ = 13,
        Bunker = 14,
        Obelisk = 15,
        RaidLocation = 16,
        SendResourcesUnit = 17,
        ResourceClicker = 18,
        DailyQuests = 19,
        DefaultWizard = 20,
        BuyDrawing = 21,
        PVP = 22,
        GlobalMission = 23,
        VIP = 24,
        /// <summary>
        /// None is 25, not zero; a default WizardType is Intro.
        /// </summary>
        None = 25,
        /// <summary>
        /// Reinforcements and MapNavigation follow None at 26 and 27, so None is not the last
        /// value.
        /// </summary>
        Reinforcements = 26,
        MapNavigation = 27
    }
}
