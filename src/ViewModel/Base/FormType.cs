/*
 * Numeric ids for every form; many later members are aliases of earlier ones, and None is 0, so
 * default(FormType) is None.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base {
  using FT = FormType;

  // ATTENTION!!!
  // ALWAYS SAVE THE FORM NUMBER FOR EACH FORM.
  // IT IS USED IN ANALYTIC! 

  public enum FormType {
    /// <summary>
    /// Real form ids start at 1 and end at UserInfoForm, which is 80.
    /// </summary>
    AllianceInfoForm = 1,
    AllianceDescriptionForm = 2,
    AllianceSettingsForm = 3,
    AllianceStatiscticsForm = 4,
    BuildingShopForm = 5,
    UnitShopForm = 6,
    UnitInfoForm = 7,
    BuildingInfoForm = 8,
    BankForm = 9,
    DailyQuestsForm = 10,
    RatingsForm = 11,
    OwnRatingForm = 12,
    BlackMarketForm = 13,
    EmbassyForm = 14,
    MailForm = 15,
    MailFriendsForm = 16,
    MailBlackListForm = 17,
    MailDialogForm = 18,
    RankPermissionsForm = 19,
    SettingsForm = 20,
    ChatForm = 21,
    CommandCenter = 22,
    TroopsInfo = 23,
    ScientificCenterForm = 24,
    TechInfoForm = 25,
    BunkerForm = 26,
    RadarForm = 27,
    TroopsSendingForm = 28,
    AllianceCandidatesForm = 29,
    AllianceMembersForm = 30,
    BattleResultForm = 31,
    QuestsForm = 32,
    QuestInfoForm = 33,
    /// <summary>
    /// 34 is not assigned, so the ids jump from 33 to 35.
    /// </summary>
    RegistrationForm = 35,
    LoginForm = 36,
    SelectAvatarForm = 37,
    BoostForm = 38,
    SendResourcesForm = 39,
    ChangeNameForm = 40,
    ObeliskForm = 41,
    NewsForm = 42,
    EmitterInfoForm = 43,
    AllianceEmittersForm = 44,
    SendAntigenForm = 45,
    TowerTroopsPermissionsForm = 46,
    AllianceBroadcastMessageForm = 47,
    FirstIntroForm = 48,
    AuthorizationForm = 49,
    GlobalMissionForm = 50,
    AggressivePackItemsForm = 51,
    BioreactorForm = 52,
    PvpQuestForm = 53,
    ViralityForm = 54,
    VipStatusForm = 55,
    VipStatusExplanationForm = 56,
    HospitalForm = 57,
    SideMissionForm = 58,
    TreasureBoxForm = 59,
    AllianceMissionForm = 60,
    GemsForm = 61,
    AggressivePacksForm = 62,
    TournamentForm = 63,
    TournamentSelectorForm = 64,
    CurrentUserInfoForm = 65,
    AnotherUserInfoForm = 66,
    ChooseCharacterForm = 67,
    FaqForm = 68,
    FaqArticleForm = 69,
    SupportForm = 70,
    SupportDialogForm = 71,
    SupportTicketsManagerForm = 72,
    MyItemsForm = 73,
    DragonInfoForm = 74,
    DragonAbilitiesSelectForm = 75,
    DragonAbilityInfoForm = 76,
    BuildingLevelsInfoForm = 77,
    AllianceCityInfoForm = 78,
    RankPermissionsListForm = 79,
    UserInfoForm = 80,
    /// <summary>
    /// From here on, members are aliases that share their target's value, so two aliases of one
    /// form cannot both be case labels in a switch, and they count as a single dictionary key.
    /// </summary>
    TroopsInfoForm = TroopsInfo,
    AggressivePackForm = AggressivePackItemsForm,
    AllianceBroadcastMessage = AllianceBroadcastMessageForm,
    Login = LoginForm,
    MailDialog = MailDialogForm,
    MyItems = MyItemsForm,
    TechInfo = TechInfoForm,
    Embassy = EmbassyForm,
    CommandCenterForm = CommandCenter,
    ScientificCenter = ScientificCenterForm,
    DragonAbilityInfo = DragonAbilityInfoForm,
    /// <summary>
    /// TechResearchInfo equals DragonAbilityInfoForm, which is 76, the same value as
    /// DragonAbilityInfo, so all three names compare equal.
    /// </summary>
    TechResearchInfo = DragonAbilityInfoForm,
    /// <summary>
    /// BuildForm, AvailableBuildingsForm and BuildingShop all equal BuildingShopForm, which is 5;
    /// ToString on 5 may return any of these four names.
    /// </summary>
    BuildForm = BuildingShopForm,
    AvailableBuildingsForm = BuildingShopForm,
    BuildingShop = BuildingShopForm,
    AllianceDescription = AllianceDescriptionForm,
    TowerTroopsPermissions = TowerTroopsPermissionsForm,
    TroopsSending = TroopsSendingForm,
    EmitterInfo = EmitterInfoForm,
    BuildingLevelsInfo = BuildingLevelsInfoForm,
    SendAntigenToEmmiter = SendAntigenForm,
    SideMissionInfoForm = SideMissionForm,
    
    /// <summary>
    /// None is declared last but is 0, below every real form id.
    /// </summary>
    None = 0
  }
}
