/*
 * Identifies A/B test groups by fixed integer ids. The ids are not contiguous: 1, 14 and 22 to 26
 * are unused. News is 27 but is declared after ElvesUnityWizard, which is 28.
 */
namespace Assets.Model.Base.Common.AbTests
{
    public enum AbTestGroupId
    {
        BlackMarket2 = 0,
        Bank1 = 2,
        AnimationPreview = 3,
        FastFirstRaidLocation = 4,
        MobileNewWizard = 5,
        MobileShowHints = 6,
        MiddleMapMode = 7,
        NeedChooseAvatar = 8,
        EarlyStoryRaidLocations = 9,
        FirstDepositOn15Level = 10,
        AllianceAcademyGroupA = 11,
        FreeSmallBoost = 12,
        DifferentMostPopularPack = 13,
        ReturnedPlayer = 15,
        NewWizardBonusPolicy = 16,
        AutohideTroops = 17,
        BigResurrectionPercent = 18,
        Trailer = 19,
        AdditionalConstructionWorker = 20,
        ShowAnimatedBattleAlways = 21,
        ElvesUnityWizard = 28,
        News = 27,
    }
}
