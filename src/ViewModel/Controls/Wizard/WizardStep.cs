/*
 * Wizard step ids grouped by hundreds, mostly one block per topic: the intro steps take 1 to 10,
 * then blocks run from 101 up to 1304. Several members carry a value from another topic's block,
 * so a value's block alone does not tell its group. No member is 0, so default(WizardStep) matches
 * no named step.
 */
namespace Assets.ViewModel.Controls.Wizard
{
    public enum WizardStep
    {
        // Обычные
        FirstIntro = 1,
        /// <summary>
        /// Implicit values follow FirstIntro, so SecondIntro is 2 and FinalStep is 10.
        /// </summary>
        SecondIntro,
        SectorBuilding,
        BuildingShop,
        OpenedBuildingInfo,
        BuildingInfoBoost,
        SectorClosedActionPanel,
        SectorActionPanelBoost,
        Outro,
        FinalStep,

        // Отдельные формы
        UnitShopAssistantOnly = 101,

        /// <summary>
        /// 102 has no member; this block continues at 103.
        /// </summary>
        BlackMarketHospital = 103,
        BlackMarketWrongTab = 104,

        UnitShop = 105,
        InfantryTab = 106,
        UnitShopSpearmanQuest = 107,
        UnitShopHuntressQuest = 108,

        OpenedUnitInfo = 109,
        OpenedUnitInfoHospital = 110,
        UnitShopQueueBoost = 111,
        UnitInfoSelectUnits = 112,
        /// <summary>
        /// Hospital and HospitalUpgradeInfo count on from 112 to 113 and 114.
        /// </summary>
        Hospital,
        HospitalUpgradeInfo,

        SectorNavigationQuests = 201,
        SectorNavigationDailyQuests = 202,
        SectorNavigationMail = 203,
        SectorNavigationRatings = 204,
        SectorNavigationSettings = 205,
        SectorNavigationBlackMarket = 206,
        SectorNavigationAlliances = 207,
        SectorNavigationUnitShop = 208,
        SectorNavigationAvatar = 209,

        TechTreeAssistantOnly = 301,
        /// <summary>
        /// ScientificCenterInfoTab takes 505 inside the personal settings block, between
        /// ChangeNameApply at 504 and UserInfo at 506.
        /// </summary>
        ScientificCenterInfoTab = 505,

        /// <summary>
        /// TechTree starts at 303; 302 goes to ScientificTab, which is declared further down.
        /// </summary>
        TechTree = 303,
        OpenedTechInfo = 304,
        TechInfoBoost = 305,
        TechnologyBoosted = 306,
        Drawing = 307,
        FirstReport = 308,

        QuestInfo = 401,
        PreRecommendedQuest = 402,
        RecommendedQuest = 403,
        Reward = 404,
        QuestsRewardPointer = 405,
        /// <summary>
        /// None is 406 and Default is 407, ordinary values inside the quest block rather than 0.
        /// </summary>
        None = 406,
        Default = 407,

        PersonalSettingsAssistantOnly = 501,
        ChangeNameButton = 502,
        ChangeNameInput = 503,
        ChangeNameApply = 504,
        UserInfo = 506,
        NewNameApplied = 507,

        BunkerSendTroops = 601,
        BunkerReturnTroops = 602,
        /// <summary>
        /// TroopsSendFormSelectAllTroops is 806, in the global map block, while 603 in this block
        /// goes to TroopsSendFormSelectTroops below.
        /// </summary>
        TroopsSendFormSelectAllTroops = 806,
        TroopsSendFormSendTroops = 604,
        BunkerInfoTab = 605,

        ObeliskTreeElement = 650,
        ObeliskDevelopSkill = 651,

        JoinAllianceAssistantOnly = 701,
        PreJoinAllianceSelector = 702,
        JoinAllianceSelector = 703,
        JoinAllianceInfo = 704,
        /// <summary>
        /// 705 has no member.
        /// </summary>
        AlliancesWrongTab = 706,
        WrongAlliancesSubtab = 707,

        GlobalMapAssistantOnly = 801,
        GlobalMap = 802,
        QuestAttackButton = 803,
        GlobalMapRaidLocation = 804,
        /// <summary>
        /// Holds 603 from the bunker block, listed here among the global map steps.
        /// </summary>
        TroopsSendFormSelectTroops = 603,
        RaidLocationAttackButton = 805,
        /// <summary>
        /// 807 follows 805; 806 is TroopsSendFormSelectAllTroops, declared above.
        /// </summary>
        RaidAttackInProgress = 807,

        MilitaryReport = 808,
        TroopsSendFormNotSelectAttackingTroops = 809,
        TroopsSendFormNotSelectDefensiveTroops = 810,

        AllianceInfoMemebers = 901,
        AllianceMember = 902,
        AllianceMemberSend = 903,
        SendResourcesButton = 904,
        ResourceUnitOnMap = 905,
        SelectAllyMember = 906,
        AlliancingistInviteMember = 907,

        /// <summary>
        /// Fills 302 in the tech tree block.
        /// </summary>
        ScientificTab = 302,

        MailTab = 1001,
        BlackMarketForm = 1002,
        RatingsForm = 1003,
        HelpTab = 1004,
        DailyQuest = 1005,
        UnitBoostForm = 1006,

        AllTutorialQuestsCompleted = 1007,

        GlobalMissionInfo = 1099,
        GlobalMissionTime = 1100,
        GlobalMissionInfoContimue = 1101,
        GlobalMissionProgress = 1102,
        GlobalMissionPersonalProgress = 1103,
        GlobalMissionTrophies = 1104,
        GlobalMissionRadar = 1105,
        GlobalMissionOutro = 1106,

        PVPIntro=1200,
        PVPTime=1201,
        PVPContinue=1202,
        PVPProgress=1203,
        PVPTrophies=1204,
        PVPOutro=1205,
        PVPGlobalMap = 1206,

        VipIntro = 1300,
        VipLevel = 1301,
        VipPoints = 1302,
        VipActivationOrPurchase = 1303,
        VipBonuses = 1304,
    }
}
