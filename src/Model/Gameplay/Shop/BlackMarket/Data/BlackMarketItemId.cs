/*
 * Black market item ids in ranges by family, each opened by an explicit value with implicit
 * followers; declared order and value order differ in places, so check the numbers when adding
 * members.
 */
namespace Assets.Model.Gameplay.Shop.BlackMarket.Data
{
	public enum BlackMarketItemId
	{
		ResourceBoostU25Free = 200,

		ResourceBoostT25Free,

		ResourceBoostM25Free,

		ResourceBoostU25,

		ResourceBoostT25,

		ResourceBoostM25,

		/// <summary>
		/// Boosts run 300 to 318: Boost1Day is 310 and the bonus variants take 311 to 318.
		/// </summary>
		Boost1Minute = 300,

		Boost3Minutes,

		Boost5Minutes,

		Boost10Minutes,

		Boost15Minutes,

		Boost30Minutes,

		Boost1Hour,

		Boost4Hours,

		Boost8Hours,

		Boost12Hours,

		Boost1Day,

		Boost5MinutesBonus,

		Boost10MinutesBonus,

		Boost15MinutesBonus,

		Boost30MinutesBonus,

		Boost1HourBonus,

		Boost4HoursBonus,

		Boost8HoursBonus,

		/// <summary>
		/// Boost1DayBonus is 317, before Boost12HoursBonus at 318, so the values don't follow
		/// duration.
		/// </summary>
		Boost1DayBonus,

		Boost12HoursBonus,

		/// <summary>
		/// Gem chests take 400 to 411.
		/// </summary>
		Gem2ChestsLvl1 = 400,

		Gem2ChestsLvl2,

		Gem2ChestsLvl3,

		Gem2ChestsLvl2To4,

		Gem2ChestsLvl3To5,

		Gem1ChestLvl1Bonus,

		Gem2ChestsLvl1Bonus,

		Gem2ChestsLvl1To3Bonus,

		Gem2ChestsLvl2Bonus,

		Gem2ChestsLvl3Bonus,

		Gem2ChestsLvl2To4Bonus,

		Gem2ChestsLvl3To5Bonus,

		GemExtractorLvl1To4 = 450,

		GemExtractorLvl1To8,

		GemExtractorLvl1To12,

		GemExtractorLvl1To4Bonus,

		GemExtractorLvl1To8Bonus,

		GemExtractorLvl1To12Bonus,

		/// <summary>
		/// VIP activators run 500 to 521, three per level band from 503, e.g. Lvl4To6 at 506 to
		/// 508, then returned and bonus variants from 518.
		/// </summary>
		VipActivator30MinutesBonus = 500,

		VipActivator60MinutesBonus,

		VipActivator1DayBonus,

		VipActivator2DaysLvl0To3,

		VipActivator7DaysLvl0To3,

		VipActivator30DaysLvl0To3,

		VipActivator2DaysLvl4To6,

		VipActivator7DaysLvl4To6,

		VipActivator30DaysLvl4To6,

		VipActivator2DaysLvl7,

		VipActivator7DaysLvl7,

		VipActivator30DaysLvl7,

		VipActivator2DaysLvl8To9,

		VipActivator7DaysLvl8To9,

		VipActivator30DaysLvl8To9,

		VipActivator2DaysLvl10,

		VipActivator7DaysLvl10,

		VipActivator30DaysLvl10,

		VipActivator2DaysReturned,

		VipActivator2DaysLvl0To3Bonus,

		VipActivator7DaysLvl7Bonus,

		VipActivator7DaysLvl0To3Bonus,

		/// <summary>
		/// VIP point packs run 601 to 607; name suffixes don't rise with value, e.g. VipPoints40 is
		/// 605.
		/// </summary>
		VipPoints5 = 601,

		VipPoints75,

		VipPoints150,

		VipPoints600,

		VipPoints40,

		VipPoints100,

		VipPoints20,

		MovementBoost075 = 700,

		MovementBoost05,

		MovementBoost075Bonus,

		MovementBoost05Bonus,

		SlotActivator = 800,

		ItemRenameSector = 900,

		ItemSetAvatar,

		ResourceGoldMoney5 = 1000,

		ResourceGoldMoney10,

		ResourceGoldMoney15,

		ResourceGoldMoney20,

		ResourceGoldMoney50,

		SkillPointsDiscard = 1500,

		ConstructionPoints = 1600,

		/// <summary>
		/// Each resource letter has a pair at base and base+1, then ten at base+10 onward, e.g.
		/// ResourceU1000 2020 through ResourceU100000 2029.
		/// </summary>
		ResourceU300 = 2010,

		ResourceU400,

		ResourceU1000 = 2020,

		ResourceU2000,

		ResourceU3000,

		ResourceU5000,

		ResourceU8000,

		ResourceU10000,

		ResourceU20000,

		ResourceU30000,

		ResourceU50000,

		ResourceU100000,

		ResourceT300 = 2040,

		ResourceT400,

		ResourceT1000 = 2050,

		ResourceT2000,

		ResourceT3000,

		ResourceT5000,

		ResourceT8000,

		ResourceT10000,

		ResourceT20000,

		ResourceT30000,

		ResourceT50000,

		ResourceT100000,

		ResourceM300 = 2080,

		ResourceM400,

		ResourceM1000 = 2090,

		ResourceM2000,

		ResourceM3000,

		ResourceM5000,

		ResourceM8000,

		ResourceM10000,

		ResourceM20000,

		ResourceM30000,

		ResourceM50000,

		ResourceM100000,

		/// <summary>
		/// Declared after the resource packs but valued 460, beside the extractors at 450 to 455.
		/// </summary>
		GemExtractorLvl5To12 = 460,

		/// <summary>
		/// AllianceCityTeleport sets 912 explicitly, so CityTeleporting's 13000 does not shift the
		/// members after it.
		/// </summary>
		SectorTeleport = 910,
		CityTeleporting = 13000, // the item the city teleport popup checks by its number
		AllianceCityTeleport = 912,
		Immediate_RegularTeleport = 913,
		Immediate_RandomTeleport = 914,
		TeleportationItemKm = 915,
		TeleportationItemKmRandom = 916,

		/// <summary>
		/// The upgrade packs, mission steps 1800 to 1803 and quest resets 1900 to 1901 are all
		/// explicit.
		/// </summary>
		ItemUpgradeBuildingPack1 = 1700,
		ItemUpgradeTechnology2Pack500 = 1710,

		StaticBonusPackAllianceMissionStep1 = 1800,
		StaticBonusPackAllianceMissionStep2 = 1801,
		StaticBonusPackAllianceMissionStep3 = 1802,
		StaticBonusPackAllianceMissionStep4 = 1803,

		VipDailyQuestsReset = 1900,
		UnlockMailPopupDailyQuestReset = 1901,

		/// <summary>
		/// Inventory keys: 2500 + 3 * (tier - 1) + (Uncommon 0, Rare 1, Epic 2); chests the same
		/// from 2520.
		/// </summary>
		InventoryKeyUncommonTier1 = 2500,
		/// <summary>
		/// By the formula, Epic tier 4 is 2500 + 3 * 3 + 2 = 2511.
		/// </summary>
		InventoryKeyEpicTier4 = 2511,

		InventoryChestTier1Uncommon = 2520,
		/// <summary>
		/// The chests follow the formula implicitly, e.g. InventoryChestTier2Rare is 2520 + 3 + 1 =
		/// 2524.
		/// </summary>
		InventoryChestTier1Rare,
		InventoryChestTier1Epic,
		InventoryChestTier2Uncommon,
		InventoryChestTier2Rare,
		InventoryChestTier2Epic,
		InventoryChestTier3Uncommon,
		InventoryChestTier3Rare,
		InventoryChestTier3Epic,
		InventoryChestTier4Uncommon,
		InventoryChestTier4Rare,
		InventoryChestTier4Epic
	}
}
