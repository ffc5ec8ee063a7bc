/*
 * Screens tracked for a first visit, numbered 0 to 11 without gaps and fixed explicitly.
 */
namespace Assets.ViewModel.Controls.Wizard
{
    public enum FirstVisitedElements
    {
        UnitShop = 0,
        UserInfo = 1,
        BlackMarket = 2,
        BlackMarketHospital = 3,
        ScientificCenter = 4,
        GlobalMap = 5,
        Embassy = 6,
        QuestsForm = 7,
        DailyQuests = 8,
        PVPForm = 9,
        HospitalForm = 10,
        Obelisk = 11
    }
}
