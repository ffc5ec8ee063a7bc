/*
 * Defines two int-backed enums: ErrorSource, a four-value tag, and ErrorCode, a table of numeric
 * error codes. Nothing here ties a source to any band of codes. ErrorCode is laid out in bands by
 * sign and size. Client in-app purchase codes run from -1000 down to -1008, auth codes from -200
 * to -213 plus -252, session and server codes lie between -101 and -1, Unknown sits at 0, and
 * command codes are positive, one block of hundreds per name prefix. Because the underlying type
 * is int, any raw number can be cast to ErrorCode even when no member has it, and such a value
 * prints as its number.
 */
namespace Assets.Model.Common.Errors
{
    /// <summary>
    /// The explicit values 0 to 3 keep each number fixed if members are reordered. Auth, at 0, is
    /// what default(ErrorSource) yields.
    /// </summary>
    public enum ErrorSource
    {
        Auth = 0,
        SignIn = 1,
        AutoRefresh = 2,
        GameCommand = 3
    }

    /// <summary>
    /// A code is stored and compared as its number, so renumbering a member changes the meaning of
    /// every value already produced under the old number. Declaration order carries no meaning of
    /// its own.
    /// </summary>
    public enum ErrorCode
    {
        #region Client

        /// <summary>
        /// This is the base of the client band. The eight codes after it are written as offsets
        /// from it, so changing this one value moves all of them together.
        /// </summary>
        InAppPurchaseError = -1000,
        /// <summary>
        /// Worked example: -1000 - 1 gives -1001. The offsets run 1 to 8, so InAppEmptyProducts
        /// ends at -1000 - 8 = -1008, the lowest value in the enum.
        /// </summary>
        InAppUserCanceled = InAppPurchaseError - 1,
        InAppItemAlreadyOwned = InAppPurchaseError - 2,
        InAppHasNotMyPayments = InAppPurchaseError - 3,
        InAppInitFailed = InAppPurchaseError - 4,
        InAppBillingUnavailable = InAppPurchaseError - 5,
        InAppInventoryLoadFailed = InAppPurchaseError - 6,
        InAppConsumeFailed = InAppPurchaseError - 7,
        InAppEmptyProducts = InAppPurchaseError - 8,

        #endregion Client

        #region Auth

        /// <summary>
        /// Auth codes run one after another from -200 to -213. That keeps them well apart from the
        /// client band at -1000 and below and from the session codes at -101 and -100.
        /// </summary>
        WrongUserSecurityKey = -200,
        UserNotFound = -201,
        GlobalUserValidationFailed = -202,
        SocialIdIsBoundToAnotherGlobalId = -203,
        PasswordIsEmpty = -204,
        CannotUpdateSession = -205,
        WrongAppId = -206,
        EmailOrPasswordEmpty = -207,
        CannotCreateGlobalUser = -208,
        UserDoesNotHaveGlobalUd = -209,
        GlobalIdIsBoundToAnotherSocialId = -210,
        InvalidClusterId = -211,
        ThereIsNoSecureConnection = -212,
        EmailAlreadyInUse = -213,
        /// <summary>
        /// This code stands alone at -252, outside the consecutive -200 to -213 run, so a range
        /// check over -213..-200 does not include it.
        /// </summary>
        FacebookValidationFailed = -252,

        #endregion Auth

        #region Command

        /// <summary>
        /// Here declaration order does not follow the numbers. -101 comes before -100, -6 and -7
        /// come before -5, and -13 to -10 sit between -3 and -2. Any test by value, such as code
        /// &lt; 0, depends only on the numbers given.
        /// </summary>
        AutoRefreshDuplicateKeyErrorCode = -101,
        AnotherUserSessionIsActive = -100,
        IpAddressIsBanned = -6,
        AccountRestriction_CanNotBeAttacked = -7,
        AccountRestriction_MessagesSendingForbidden = -5,
        AccountRestriction_TradingUnitsForbidden = -4,
        UserIsBanned = -3,
        GameServerNetworkErrorWithRestart = -13, //The client should restart the game
        GameServerNetworkError = -12, //The client should re-initiate request (indended to use by auth server)
        /// <summary>
        /// The server availability codes -13 to -10 form their own run, separate from
        /// ServerUnavailable at -2 and ServerUnknown at -1.
        /// </summary>
        AuthServerUnavaliable = -11,
        GameServerUnavaliable = -10,
        ServerUnavailable = -2,
        ServerUnknown = -1,
        /// <summary>
        /// Unknown is 0, which is what an unset ErrorCode field or default(ErrorCode) holds. It is
        /// also the boundary between the negative codes above and the positive command codes below.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Generic_ codes run 1 to 18. Generic_InvalidClientVersion is set apart at 99, still below
        /// the Shop_ block that begins at 101.
        /// </summary>
        Generic_ObjectNotFound = 1,
        Generic_ObjectTypeMismatch = 2,
        Generic_ObjectsDataMismatch = 3,
        Generic_InvalidObjectLevel = 4,
        Generic_NotEnoughResources = 5,
        Generic_TroopsWrongCount = 6,
        Generic_UserLevelsMismatch = 7,
        Generic_ObjectTypeNotFound = 8,
        Generic_InvalidObjectType = 9,
        Generic_NotEnoughFriends = 10,
        Generic_UserIsNotFriend = 11,
        Generic_InsufficientUserLevel = 12,
        Generic_WrongResources = 13,
        Generic_WrongTroops = 14,
        Generic_UserIsNotPlacedOnMap = 15,
        Generic_FunctionalityIsDisabledForUser = 16,
        Generic_FunctionalityIsDisabled = 17,
        Generic_UserIsUnderElderProtection = 18,
        Generic_InvalidClientVersion = 99,
        /// <summary>
        /// Shop_ has two runs: 101 to 108, then 150 to 154. No member has a value from 109 to 149.
        /// </summary>
        Shop_ObjectCannotBeBought = 101,
        Shop_NotEnoughResources = 102,
        Shop_RequiredObjectMissing = 103,
        Shop_ObjectOfSameGroupInProgress = 104,
        Shop_ObjectLimitReached = 105,
        Shop_MaximumLevelReached = 106,
        Shop_ExistingObjectsOfSameTypeShouldHaveMaxLevel = 107,
        Shop_LowUserLevel = 108,
        Shop_TroopsWrongCountToBuy = 150,
        Shop_TooLowMoneyBalance = 151,
        Shop_ConstructionWorkersCountLimitReached = 152,
        Shop_NotEnoughConstructionBlocks = 153,
        Shop_TroopsQueueLimitReached = 154,
        /// <summary>
        /// Drawing_ codes fill 201 to 206. Technology_ has the single value 300, which starts its
        /// hundred at a round number.
        /// </summary>
        Drawing_AlreadyExists = 201,
        Drawing_NotCollected = 202,
        Drawing_NotFound = 203,
        Drawing_PartNotFound = 204,
        Drawing_UserStationAlreadyClicked = 205,
        Drawing_PartNotSet = 206,
        Technology_AlreadyExists = 300,
        /// <summary>
        /// Sector_ codes start at 401 and reach 419.
        /// </summary>
        Sector_RegularBuildingsSquare = 401,
        Sector_DefensiveBuildingsSquare = 402,
        Sector_WallsAreLongerThenPossible = 403,
        Sector_InvalidName = 404,
        Sector_ScenesDataMismatch = 405,
        Sector_BuildingIsNotBroken = 406,
        Sector_YouAlreadyRepairedBuildingForUserToday = 407,
        Sector_BuildingIsOutOfSector = 408,
        Sector_CannotHideBuilding = 409,
        Sector_BuildingCouldNotBeClicked = 409, //Looks like missed mapping to this known error code on client
        Sector_BuildingHasNoLocalStorage = 410,
        Sector_TooEarlyToCollectResources = 411,
        Sector_BuildingCanBeRepairedByOwnerOnly = 412,
        Sector_OnlyOneBuildingCanBePlacedOnSlot = 413,
        Sector_BuildingCannotBePlacedOnSlotOfThisType = 414,
        Sector_SlotDoesNotExist = 415,
        Sector_BuildingCountIsGreaterThanSlotCount = 416,
        Sector_RoadSquare = 413, //Looks like missed mapping to this known error code on client
        Sector_InvalidAvatarId = 417,
        Sector_NoItemToRenameSector = 418,
        Sector_NoItemToSelectCharacter = 419,
        /// <summary>
        /// Trading_ fills 501 to 508. The 600 hundred is shared by SectorExtension_ at 601 to 603
        /// and CitySkin_ at 611 to 613.
        /// </summary>
        Trading_NotEnoughCaravans = 501,
        Trading_InvalidOffer = 502,
        Trading_SameResourcesOffered = 503,
        Trading_SameDrawingsOffered = 504,
        Trading_InvalidExchangeRate = 505,
        Trading_OfferAlreadyAcceptedOrRemovedByOwner = 506,
        Trading_OfferDailyLimitReached = 507,
        Trading_CapacityDailyLimitReached = 508,
        SectorExtension_ExtensionNotFound = 601,
        SectorExtension_SmallerExtensionShouldBeBought = 602,
        SectorExtension_SectorIsGreaterOrEqualsToExtension = 603,
        CitySkin_NotFound = 611,
        CitySkin_AlreadyPurchased = 612,
        CitySkin_Expired = 613,
        /// <summary>
        /// Boost_ fills 701 to 707, and Points_ follows with 801 to 803.
        /// </summary>
        Boost_ObjectIdNotSet = 701,
        Boost_BoostNotFound = 702,
        Boost_ObjectNotFoundOrNotConstructing = 703,
        Boost_ResourceMiningBoostAlreadyActive = 704,
        Boost_CannotBoostBrokenBuilding = 705,
        Boost_CannotBoostBuilding = 706,
        Boost_ResourceConsumptionBonusBoostAlreadyActive = 707,
        Points_ObjectHasZeroLevel = 801,
        Points_ObjectIsConstructing = 802,
        Points_NegativeAmountToAdd = 803,
        /// <summary>
        /// The six UserResourceFlow_ limit codes fill 901 to 906.
        /// </summary>
        UserResourceFlow_LimitReached = 901,
        UserResourceFlow_ResourceCaravansTotalDailyLimitReached = 902,
        UserResourceFlow_ResourceCaravansUserDailyLimitReached = 903,
        UserResourceFlow_DrawingCaravansTotalDailyLimitReached = 904,
        UserResourceFlow_ReceipientIncommingLimitReached = 905,
        UserResourceFlow_ReceipientIncommingDrawigsLimitReached = 906,
        /// <summary>
        /// From here each group takes its own hundred above 1000: Treasure_ is 1001 to 1003 and
        /// Troops_ is 1101 to 1104.
        /// </summary>
        Treasure_InvalidBoxRequest = 1001,
        Treasure_OpenedBoxesLimitReached = 1002,
        Treasure_OpenedFriendsBoxesLimitReached = 1003,
        Troops_RobberyLimitReached = 1101,
        Troops_CannotPerformHostileActionsAgainstAllies = 1102,
        Troops_CountNotSet = 1103,
        Troops_UnitSizeLimitReached = 1104,
        /// <summary>
        /// This code has no group prefix, yet it is the only member in the 1200 hundred.
        /// </summary>
        FailedToAddCreaditStrangeVotesValue = 1201,
        Kit_AlreadyBoughtToday = 1301,
        Kit_WrongUserLevel = 1302,
        Kit_CommandCenterRequired = 1303,
        /// <summary>
        /// Kit_ holds 1301 to 1303, and Cancel_ runs 1401 to 1408.
        /// </summary>
        Cancel_ObjectNotFoundOrNotConstructing = 1401,
        Cancel_CancellationPeriodIsOver = 1402,
        Cancel_CouldNotCancelTradingOfferUnit = 1403, //Could not cancel trading offer unit already taken from user
        Cancel_CouldCancelMovingForwardUnitOnly = 1404,
        Cancel_CancelAlreadyInProgress = 1405,
        Cancel_CancelIsNotAllowed = 1406, //This type of job cannot be cancelled
        Cancel_CouldNotCancelMissileStrike = 1407,
        Cancel_ResourcesFlowLimitReached = 1408,
        /// <summary>
        /// Unit_ runs 1501 to 1506 and resumes at 1508, so no member has 1507.
        /// </summary>
        Unit_UnitNotFound = 1501,
        Unit_UserIsNotUnitOwner = 1502,
        Unit_UnitCanBeHiddenInOwnerBunkerOnly = 1503,
        Unit_TargetIsNotSupportedByChosenMissiles = 1504,
        Unit_TargetSectorIsOccupiedByUnitOwner = 1505,
        Unit_WrongUnitState = 1506,
        Unit_CaravanMovingLimitReached = 1508, //User reached trading object moving limit
        Unit_AttackMovingLimitReached = 1509, //User reached attack object moving limit
        Unit_ReconMovingLimitReached = 1510, //User reached recon object moving limit
        /// <summary>
        /// Mine_ fills 1601 to 1608 and SpecialOffer_ fills 1701 to 1705.
        /// </summary>
        Mine_MineNotFound = 1601,
        Mine_UserIsNotMineOwner = 1602,
        Mine_MineIsClosed = 1603,
        Mine_TooEarlyToCollect = 1604,
        Mine_CountLimitReached = 1605,
        Mine_CouldNotSendTradingUnit = 1606,
        Mine_LevelIsTooLow = 1607,
        Mine_LevelIsTooHigh = 1608,
        SpecialOffer_OfferIndexOutOfRange = 1701,
        SpecialOffer_BoughtOffersLimitReached = 1702,
        SpecialOffer_OfferAlreadyBought = 1703,
        SpecialOffer_BoughtObjectsLimitReached = 1704, //User already constructing maximum allowed amount of this object type
        SpecialOffer_CoordinatesNotSetForBuilding = 1705,
        /// <summary>
        /// Message_ holds 1801 to 1803, and Cyborg_ runs 1901 to 1907.
        /// </summary>
        Message_MessageLimitPerDayReached = 1801,
        Message_AllianceLeaderMessagesDailyLimitReached = 1802,
        Message_AllianceDeputiesMessagesDailyLimitReached = 1803,
        Cyborg_UserIsNotFriend = 1901,
        Cyborg_CyborgLaboratoryRequired = 1902,
        Cyborg_CyborgIsAlreadyCreatedFromUser = 1903,
        Cyborg_CyborgIsAlreadyCreatedForGivenUser = 1904, //For current user
        Cyborg_CyborgsCreatedDailyLimitReached = 1905,
        Cyborg_CyborgsCreatedForOtherUserDailyLimitReached = 1906,
        Cyborg_TotalCyborgsLimitReached = 1907,
        /// <summary>
        /// Artifact_ runs 2001 to 2013, then Location_ runs 2101 to 2115.
        /// </summary>
        Artifact_ArtifactNotFound = 2001,
        Artifact_CouldNotMoveExpiringArtifact = 2002,
        Artifact_CouldNotMoveArtifactToTemporaryStorage = 2003,
        Artifact_InvalidStorageIdsLength = 2004,
        Artifact_InvalidActiveSlot = 2005,
        Artifact_InvalidActiveSlotSet = 2006,
        Artifact_StorageSlotsLimitReached = 2007, //User can not move artifact to temporaty storage as it's limit is reached
        Artifact_InsufficientUserLevel = 2008,
        Artifact_CouldNotFindFreeStorageSlot = 2009,
        Artifact_ArsenalBuildingNeeded = 2010,
        Artifact_CouldNotBuyActiveSlot = 2011,
        Artifact_SlotIndexIsOutOfRange = 2012,
        Artifact_CouldNotUseLockedSlot = 2013,
        Location_LocationIsNotMine = 2101,
        Location_UserIsNotInAlliance = 2102,
        Location_CouldNotSendReinforcementToEnemyOrEmptyTower = 2103,
        Location_MaximumTowerLevelReached = 2104,
        Location_TowerIsNotOccupied = 2105,
        Location_NotEnoughAntigenForMutation = 2106,
        Location_TowerIsTooFarToSendAntigen = 2107,
        Location_TooLowTowerLevel = 2108,
        Location_UserIsNotAllowedToUseAntigen = 2109,
        Location_InvalidOrder = 2110,
        Location_NotEnoughTimeInAllianceToContributeResources = 2111,
        Location_ExceedDailyLimitForTowerUpdates = 2112,
        Location_TowerSlotNotFound = 2113,
        Location_TowerSlotIsAlreadyBought = 2114,
        Location_TowerNoSlotsForCurrentTowerLevel = 2115,
        /// <summary>
        /// BlackMarket_ numbering is sparse: 2200 to 2203, 2205, then 2210 to 2219. No member has
        /// 2204 or 2206 to 2209.
        /// </summary>
        BlackMarket_DrawingPurchaseDailyLimitReached = 2200,
        BlackMarket_TroopsPurchaseDailyLimitReached = 2201,
        BlackMarket_StrategyTroopsPurchaseDailyLimitReached = 2202,
        BlackMarket_BuildingPositionShouldBeSet = 2203,
        BlackMarket_BoughtBuildingTypeLimitReached = 2205,
        BlackMarket_TechnologyShouldBeLearnedOrBeNearestToLearn = 2210,
        BlackMarket_TechnologyShouldBeNearestToLearn = 2211,
        BlackMarket_InvalidCaravansCapacityBoostId = 2212,
        BlackMarket_CaravansCapacityBoostLimitReached = 2213,
        BlackMarket_BlackCrystalShopDisabled = 2214,
        BlackMarket_MaximumExtraFavoriteUsersReached = 2215,
        BlackMarket_InvalidExtraFavoriteUsersBoostId = 2216,
        BlackMarket_DrawingPartAlreadyPurchased = 2217,
        BlackMarket_BlackCrystalsTechnologiesShouldBeLearnedFirst = 2218,
        BlackMarket_SaleableExperienceMaxLevelReached = 2219,
        /// <summary>
        /// These four BlackMarket_ values, 2119 to 2122, are numerically below the 2200 to 2219
        /// codes declared just before them. Sorting by value therefore places them ahead of the
        /// rest of their prefix group.
        /// </summary>
        BlackMarket_CannotFindItem = 2119,
        BlackMarket_ItemCannotBeBought = 2120,
        BlackMarket_CannotFindBoughtItem = 2121,
        BlackMarket_CannotActivateBoughtItem = 2122,
        /// <summary>
        /// Raid_ holds 2300 to 2302, and Resurrection_ has the single value 2401.
        /// </summary>
        Raid_RaidLocationNotFound = 2300, //No story part location found
        Raid_RaidLocationClosed = 2301, //Story part location is not opened yet
        Raid_WrongTroopsOrder = 2302, //Wrong order of units in raid (infantry, armored, artillery)
        Resurrection_WrongTroopsPassed = 2401,
        Skill_NotEnoughSkillPoints = 2501,
        Skill_SkillImprovementInProgress = 2501, //This mistake was ignored for many years, so now it will stay until more values will be added
        /// <summary>
        /// Skill_ continues one by one up to 2511.
        /// </summary>
        Skill_RequiredSkillMissing = 2502,
        Skill_MaximumLevelReached = 2503,
        Skill_SkillNotFound = 2504,
        Skill_WrongPointsAmountToDiscard = 2505,
        Skill_DiscardWillBreakSkillDependencies = 2506,
        Skill_CouldNotDiscardPointsFromImprovingSkill = 2507,
        Skill_WrongPointsCount = 2508,
        Skill_NoDiscardItemFound = 2509,
        Skill_Disabled = 2510,
        Skill_SkillInstantIsNotInProgress = 2511,
        /// <summary>
        /// ResourcesConversion_ fills 2601 to 2604.
        /// </summary>
        ResourcesConversion_TypeNotFound = 2601,
        ResourcesConversion_JobAlreadyInProgress = 2602,
        ResourcesConversion_InvalidScaleFactor = 2603,
        ResourcesConversion_StorageLimitWillBeExceeded = 2604,
        /// <summary>
        /// Occupation_, CooperativeAttack_ and Quest_ start at round hundreds (2700, 2800, 2900).
        /// Most groups below 2300 start at x01 instead.
        /// </summary>
        Occupation_UserHasNoOccupantUnit = 2700, //User have no occupant units of sufficient level to occupy other user
        Occupation_UserIsAlreadyOccupied = 2701 ,//Can not occupy already occupied user
        Occupation_UserIsNotOccupied = 2702, //Can not calculate occupation resources because user is not occupied
        Occupation_OccupiedUsersLimitReached = 2703,
        Occupation_WrongResourceTypeIdToCollect = 2704,
        Occupation_TooEarlyToCollectResources = 2705,
        CooperativeAttack_UserIsNotInAlliance = 2800, //Attempt to attack with support user or support user sends reinforcements to user without alliance
        CooperativeAttack_ToLowRankToAttack = 2801, //Support user sends reinforcements to alliance member with rank not lower than leader's one
        CooperativeAttack_TooManySupportUsersSelected = 2802,
        CooperativeAttack_WrongSupportUserSelected = 2803,
        CooperativeAttack_SupportUserReinforcementNotFound = 2804,
        CooperativeAttack_SupportUserNotEnoughReinforcementsFound = 2805,
        CooperativeAttack_SectorArracksAreDisabled = 2806,
        Quest_GlobalEventBonusesMismatch = 2900,
        Quest_GlobalEventBonusNotFound = 2901,
        /// <summary>
        /// Alliance_ is the largest group, running without a gap from 3001 to 3067. The member with
        /// the plural Alliances_ prefix at 3013 falls inside the same run.
        /// </summary>
        Alliance_UserAlreadyInAlliance = 3001,
        Alliance_LeaderNotFound = 3002,
        Alliance_NameAlreadyTaken = 3003,
        Alliance_NotFound = 3004,
        Alliance_Deleted = 3005, //Method cannot be applied to alliance that is currently under deletion
        Alliance_UserIsNotAllianceMember = 3006,
        Alliance_LeaderShouldDelegateRank = 3007,
        Alliance_LowMemberRank = 3008, //User is not allowed to perform chosen action
        Alliance_MembersLimitReached = 3009,
        Alliance_InvitationsLimitReached = 3010,
        Alliance_UserIsNotAllowedToChangeHisRank = 3011,
        Alliance_CannotChangeRankOfEqualMember = 3012,
        Alliances_GlobalStatusesLimitReached = 3013, //Limit of alliance statuses is exceeded
        Alliance_InvalidName = 3014,
        Alliance_InvalidFlag = 3015,
        Alliance_UserAlreadyInvited = 3016,
        Alliance_UserAlreadyRequested = 3017,
        Alliance_InvitationNotFound = 3018,
        Alliance_UserIsNotInvited = 3019,
        Alliance_UserRequestLimitReached = 3020,
        Alliance_RequestNotFound = 3021,
        Alliance_UserCannotRemoveHimself = 3022,
        Alliance_CannotSetRankHigherOrEqualThanCurrentUserRank = 3023,
        Alliance_CannotRemoveEqualOrHigherRankUser = 3024,
        Alliance_TooLongText = 3025,
        Alliance_RequestsLimitReached = 3026,
        Alliance_InvalidId = 3027,
        Alliance_DiplomacyStatusesLimitReached = 3028,
        Alliance_ExtensionsNotSupported = 3029, //Current alliance status does not support allocating memorial building
        Alliance_ExtensionNotFound = 3030,
        Alliance_AllianceIsGreaterOrEqualsToExtension = 3031,
        Alliance_ExtensionAlreadyBought = 3032,
        Alliance_SmallerExtensionShouldBeBoughtFirst = 3033,
        Alliance_NoMobilizers = 3034,
        Alliance_UserIsNotAllowedToFiveAntigenUsagePermission = 3035,
        Alliance_CannotAllowAntigenUsageToEqualMember = 3036,
        Alliance_CannotRestoreAllianceNotUnderDeletion = 3037,
        Alliance_CannotTakeAchievementBonus = 3038,
        Alliance_CannotFindAllianceRelation = 3039, //No alliance alliance relation found (attack war, diplomatic status etc)
        Alliance_WrongRelationshipStateAction = 3040, //Trying to accept own request
        Alliance_CannotStopTerminationStartedByAnotherAlliance = 3041,
        Alliance_CannotAttackAllyAllianceTower = 3042, //Can not attack alliance tower of ally alliance
        Alliance_CannotMakeStatusToAllianceWithoutAnyTower = 3043, //Can not set status to alliance without any tower
        Alliance_CannotMakeDiplomaticDecidions = 3044, //User have not diplomatic permission to do diplomatic actions
        Alliance_UserShouldPassTrialPeriod = 3045, //User is new in alliance and is not allowed to chosen type of actions
        Alliance_AcademySettingsAreIncorrect = 3046,
        Alliance_ApproptiateAllianceIsNotFound = 3047,
        Alliance_AcademyLimitReached = 3048,
        Alliance_IncorrectLevelToJoinAcademy = 3049,
        Alliance_AcademyDisabled = 3050, //Owner alliance has academy but is not allowed to be used
        Alliance_UserWasRemovedLessThan7DaysAgo = 3051,
        Alliance_CurrentUserIsAlreadyInAlliance = 3052,
        Alliance_NewMembersDisabled = 3053,
        Alliance_NotEnoughResources = 3054,
        Alliance_CannotUseArmyUsersInTrialPeriod = 3055,
        Alliance_CannotInitiateAttackInTrialPeriod = 3056,
        Alliance_CannotPromoteUserToLeaderInTrialPeriod = 3057,
        Alliance_WrongEventSearchParams = 3058,
        Alliance_InvalidUserId = 3059,
        Alliance_InvalidRankId = 3060,
        Alliance_CannotReturnTowerTroops = 3061,
        Alliance_KnownAllianceProposalAlreadyExists = 3062,
        Alliance_MilitaryDataIsNotFound = 3063,
        Alliance_CannotJoinThisAllianceAcademy = 3064, //Cannot join to academy; the oldest incorrect alliance task should be finished first
        Alliance_InvalidShortName = 3065,
        Alliance_ShortNameAlreadyTaken = 3066,
        Alliance_UserAlreadyInOtherAlliance = 3067,
        /// <summary>
        /// StoryRaid_ has 3101 and Rating_ holds 3201 to 3203.
        /// </summary>
        StoryRaid_InsufficientRaidLocationMaxWonLevel = 3101,
        Rating_GlobalMissionIsNotStarted = 3201,
        Rating_NotAvailable = 3202,
        Rating_UserDoesntHavePvP = 3203,
        /// <summary>
        /// Gem_ runs 3301 to 3314.
        /// </summary>
        Gem_GemsDisabled = 3301,
        Gem_NoFreeGemSlots = 3302,
        Gem_CannotSetGemIntoSlot = 3303,
        Gem_GemNotFound = 3304,
        Gem_IncorrectGemsCountForUpgrade = 3305,
        Gem_UserDoesntHaveGems = 3306,
        Gem_IncostintentGemsTypeOrLevel = 3307,
        Gem_ItemIsNotFound = 3308,
        Gem_InappropriateItemForSuchGem = 3309,
        Gem_NoSuchActiveGem = 3310,
        Gem_GemIsAlreadyOfMaxLevel = 3311,
        Gem_AllSlotsAreAlreadyActive = 3312,
        Gem_UserDoesNotHaveItemForGemSlotActivation = 3313,
        Gem_GemLabIsNotAppropriateLevel = 3314,
        /// <summary>
        /// Vip_ holds 3401 and 3402, and DiscountOffer_ fills 3501 to 3505.
        /// </summary>
        Vip_ThereIsNoActiveState = 3401,
        Vip_CannotContinueBonusItem = 3402,
        DiscountOffer_CanNotOpenNewDiscountToday = 3501,
        DiscountOffer_NoSuchSegment = 3502,
        DiscountOffer_NoSuchType = 3503,
        DiscountOffer_CanNotResurrectMoreTroopsThanLeft = 3504,
        DiscountOffer_CanNotBuyMoreTroopsThanLeft = 3505,
        /// <summary>
        /// The 3600 hundred is split at its half: DragonAbility_ uses 3601 to 3606 and
        /// DragonActication_ uses 3651 to 3655.
        /// </summary>
        DragonAbility_NotEnoughAbilityPoints = 3601,
        DragonAbility_AbilityImprovementInProgress = 3602,
        DragonAbility_RequiredAbilityMissing = 3603,
        DragonAbility_MaximumLevelReached = 3604,
        DragonAbility_AbilityImprovementNotInProgress = 3605,
        DragonAbility_AbilityInstantIsNotInProgress = 3606,
        DragonActication_AlreadyActivated = 3651,
        DragonActication_ActiveAbilitiesLimitReached = 3652,
        DragonActication_ActiveVipAbilitiesLimitReached = 3653,
        DragonActication_ActivationPerDayLimitReached = 3654,
        DragonActication_NotEnoughResources = 3655,
        /// <summary>
        /// Dragon_ holds 3701 to 3703, and Inventory_ has the single value 3801.
        /// </summary>
        Dragon_Disabled = 3701,
        Dragon_InvalidName = 3702,
        Dragon_CannotBuyHits = 3703,
        Inventory_InventoryItemIsInProgress = 3801,
        /// <summary>
        /// AllianceCity_ fills 3901 to 3915. SectorTeleportation_ takes the second half of that
        /// hundred with 3951 and 3952.
        /// </summary>
        AllianceCity_AllianceHasNoCity = 3901,
        AllianceCity_AllianceMemberIsOnTrialPeriod = 3902,
        AllianceCity_OperationIsNotPermitted = 3903,
        AllianceCity_CannotBuyCash = 3904,
        AllianceCity_CannotBuyTechPoints = 3905,
        AllianceCity_CantMoveCityOften = 3906,
        AllianceCity_CityIsAlreadyOnMaxlevel = 3907,
        AllianceCity_InvalidPosition = 3908,
        AllianceCity_PositionIsTaken = 3909,
        AllianceCity_RenamingForbidden = 3910,
        AllianceCity_ResourcePackNotFound = 3911,
        AllianceCity_TechnologyIsAlreadyOfMaxLevel = 3912,
        AllianceCity_TechnologyIsUpgrading = 3913,
        AllianceCity_TechnologyNotFound = 3914,
        AllianceCity_TooLongName = 3915,
        SectorTeleportation_TeleportationDelayInProgress = 3951,
        SectorTeleportation_UserIsAlreadyMovingOrInactive = 3952,
        /// <summary>
        /// Payment_ starts at a round 4000, and its first member is Payment_Ok. A check such as
        /// code != Unknown is true for it just as for the others.
        /// </summary>
        Payment_Ok = 4000,
        Payment_StatusFailed = 4001,
        Payment_StatusInitedProcessing = 4002,
        Payment_InvalidReciept = 4003,
        /// <summary>
        /// LoyalityProgram_ holds 4500 and 4501, halfway through the 4000s.
        /// </summary>
        LoyalityProgram_NoPrizeForSuchDay = 4500,
        LoyalityProgram_UserHasNoPrizes = 4501,
        /// <summary>
        /// At 5000 this is the highest value in the enum. The lowest is InAppEmptyProducts at
        /// -1008.
        /// </summary>
        User_InvalidUserName = 5000,
        #endregion Command
    }
}
