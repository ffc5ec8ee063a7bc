/*
 * Codes for where gold money goes or comes from. Purchases, boosts and other spending-named
 * entries take negative values from -1 down to -32. Gains such as quests, bank purchases and
 * refunds take positive values from 1 to 12.
 */
namespace Assets.Model.Gameplay.Stats
{
    public enum GoldMoneySourceType
    {
        /// <summary>
        /// The negative codes run without gaps from -1 to -32, so the next free negative code is
        /// -33.
        /// </summary>
        TroopsPurchaseOrUpgrade = -1,
        BuildingPurchaseOrUpgrade = -2,
        TechnologyPurchaseOrUpgrade = -3,
        DefensiveOrDecorPurchase = -4,
        Boost = -5,
        BoostInstantBuilding = -6,
        BoostInstantTechnology = -7,
        BoostInstantTroopsOrder = -8,
        BoostInstantTroopsQueue = -9,
        BoostResourcesTitanite = -10,
        BoostResourcesUranium = -11,
        BoostResourcesMoney = -12,
        BoostResourcesConsumptionTitanite = -13,
        BoostResourcesConsumptionUranium = -14,
        BoostResourcesConsumptionMoney = -15,
        TroopsResurrection = -16,
        PurchaseInBlackMarket = -17,
        AllianceCreation = -18,
        ArtifactStorageSlotPurchase = -19,
        ArtifactActiveSlotPurchase = -20,
        SectorExtension = -21,
        InstantTroopsReturn = -22,
        ConstructionWorkers = -23,
        AllianceExtension = -24,
        DrawingPurchase = -25,
        AllianceRename = -26,
        TowerUpgrade = -27,
        FlagPurchase = -28,
        SkillTreeDiscard = -29,
        ResourceConversion = -30,
        BlackMarketItem = -31,
        DailyQuestBoost = -32,

        /// <summary>
        /// The positive codes start again at 1. No member is 0, so default(GoldMoneySourceType)
        /// matches no named value.
        /// </summary>
        Quest = 1,
        BankPurchase =2,
        WeeklyBonus =3,
        TopRating = 4,
        FriendsInvitation =5,
        CollectionFromMine = 6,
        Npp =7,
        TrialPay =8,
        Compensation =9,
        Refund =10,
        PersonalAchievement =11,
        LevelUp =12
    }
}
