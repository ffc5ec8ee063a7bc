/*
 * UI notification kinds with no explicit numbers: 59 members counted from 0 in declared order, so
 * inserting or reordering any member renumbers every later one.
 */
namespace Assets.Model.Gameplay.Misc
{
	public enum UiNotificationTypeId
	{
		QuestCompleted,

		GlobalMissionCompleted,

		RaidStoryCompleted,

		PersonalDailyQuestCompleted,

		AllianceDailyQuestCompleted,

		QuestAwardReceived,

		GlobalMissionAwardReceived,

		DailyQuestAwardReceived,

		BuildingCompleted,

		TechnologyResearchCompleted,

		SkillResearchCompleted,

		TrainingCompleted,

		/// <summary>
		/// The trading-unit kinds here are 12 to 14, while TradingUnitSent is 58.
		/// </summary>
		TradingUnitArrivedToMe,

		TradingUnitArrived,

		TradingUnitReturned,

		BattleUnitArrivedToMe,

		BattleUnitArrived,

		ReinforcementUnitArrived,

		ReinforcementUnitArrivedToRaidLocation,

		IntelligenceUnitArrived,

		UnitInBunker,

		UnitReturnedFromBunker,

		/// <summary>
		/// Reinforcement is 22, separate from ReinforcementUnitArrived (17) and
		/// ReinforcementArrivedToMe (31).
		/// </summary>
		Reinforcement,

		UserAttacked,

		AvatarChanged,

		NickChanged,

		ItemWasBoughtAndActivated,

		ItemActivated,

		LoyalityPrizeObtained,

		GoldMoneyItemActivated,

		TroopsResurrected,

		ReinforcementArrivedToMe,

		UnitArrivedBack,

		MorganaAttacksEmitter,

		PlayerAttacksEmitter,

		AntigenSent,

		ResourcesSentOnTower,

		GoldMoneySentOnTower,

		GoldMoneyAdded,

		TroopsMutated,

		BlackMarketUnitWasBought,

		/// <summary>
		/// The black market purchase kinds run 40 to 46, ending with BlackMarketItemBought.
		/// </summary>
		BlackMarketDrawingWasBought,

		BlackMarketSkinWasBought,

		BlackMarketCaravansBoostWasBought,

		BlackMarketSkillPointWasBought,

		BlackMarketExtraUsersWasBought,

		BlackMarketItemBought,

		AllianceInviteSent,

		AllianceInvitationAccepted,

		AllianceRequestAccepted,

		MineResourcesCollected,

		FinishConversionJob,
		/// <summary>
		/// ViralityRewardReceived is 52, and the list ends with TradingUnitSent at 58.
		/// </summary>
		ViralityRewardReceived,
		TournamentAwardReceived,
		SessionChestReceived,
		AllianceMissionChestReceived,
		AllianceAchievementBonusReceived,
		CharacterChanged,
		TradingUnitSent
	}
}
