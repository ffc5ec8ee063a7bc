/*
 * Statistic types numbered implicitly from 0 (RatingTop10) to 33 (TotalResources); none is
 * explicit, so inserting a member renumbers every later one.
 */
namespace Assets.Model.Gameplay.Quests.Completions
{
	public enum StatsTypeId
	{
		RatingTop10,

		RatingWin,

		SectorsLiberation,

		ReinforcementsSent,

		FunctionalBuildings,

		FunctionalBuildingsUpgrade,

		DecorBuildings,

		DefensiveBuildings,

		ResourcesMining,

		MoneyMining,

		TitaniteMining,

		UraniumMining,

		TechnologiesLearning,

		TechnologiesUpgrading,

		/// <summary>
		/// The four branch training stats take 14 to 17, then attacking is 18 and defensive 19.
		/// </summary>
		InfantryTroopsTraining,

		ArmouredTroopsTraining,

		ArtilleryTroopsTraining,

		AerospaceTroopsTraining,

		AttackingTroopsTraining,

		DefensiveTroopsTraining,

		SuccessfulIntelligence,

		InvitedFriends,

		ClanMembers,

		OwnOffersAccepted,

		TitaniumTreasureBoxes,

		UraniumTreasureBoxes,

		MoneyTreasureBoxes,

		CyborgsCreated,

		CaravansSent,

		DailyQuestCompleted,

		AllianceDailyQuestCompleted,

		VipDailyQuestCompleted,

		SuccessfulAttack,

		TotalResources
	}
}
