/*
 * Popup kinds, valued 0 to 33 by declared position with no explicit values; AlertPopup is 0 and
 * the default. Inserting a member shifts every later value.
 */
namespace Assets.ViewModel
{
    public enum PopupType
    {
        AlertPopup,        
        MissingGoldMoneyPopup,
        ChooseLanguagePopup,
        ContactsNotePopup,
        ChatUserPopup,
        RequestReturnNothingPopup,
        AllianceRequestSentPopup,
        LevelUpPopup,
        ChangeRankPopup,
        ConsumptionPerHourExceedPopup,
        PasswordResetPopup,
        CapacityAlertPopup,
        ConstructionAvailabilityPopup,
        WizardPopup,
        ErrorIntroPopup,
        TrainingTimeLimitExceedPopup,
        AllianceAchievementPopup,
        DevelopmentPopup,
        SkillInfoPopup,
        PurchaseConfirmationPopup,
        ResourceSpecifiedPurchaseConfirmationPopup,
        LoyaltyPopup,
        AllianceMessageRecipientsPopup,
        /// <summary>
        /// The five global map menu popups take 24 to 28.
        /// </summary>
        GlobalMapSectorMenuPopup,
        GlobalMapRaidLocationMenuPopup,
        GlobalMapLocationMenuPopup,
        GlobalMapUnitMenuPopup,
        GlobalMapTowerMenuPopup,
        AuthorizationPopup,
        ConstructionWorkerPopup,
        VipLevelUpPopup,
        LevelUpMissionPopup,
        AppRatePopup,
        /// <summary>
        /// GooglePlayPopup is 33, so a member appended after it takes 34 and leaves the others
        /// unchanged.
        /// </summary>
        GooglePlayPopup,
    }
}
