/*
 * Notification type ids: 0 to 15 are set one by one, then a run starts at 100 and counts up
 * implicitly.
 */
namespace Assets.Model.Gameplay.Misc
{
	public enum NotificationTypeId
	{
		Other = 0,

		SectorReconSuccessful = 1,

		SectorRaidSuccessful = 2,

		EnemyIsComing = 3,

		ReinforcementArrived = 4,

		SomeoneHasSentHisCaravansToYou = 5,

		MessageReceived = 6,

		YouHaveBeenAcceptedToTheAlliance = 7,

		YouHaveBeenRemovedFromAlliance = 8,

		DragonsArrived = 9,

		AllianceMemberAdded = 10,

		AllianceMemberRankChanged = 11,

		AllianceAchievementCompleted = 12,

		TowerReconSucessful = 13,

		TowerAttackRepulsed = 14,

		TowerAttackSucessful = 15,

		BuildingFinished = 100,

		/// <summary>
		/// The implicit run goes from ResearchFinished at 101 to AddedNewRaidLocations at 110;
		/// inserting a member within it shifts every later value.
		/// </summary>
		ResearchFinished,

		SkillFinished,

		TroopsFinished,

		DailyQuestFinished,

		ResourcesConversionFinished,

		RobberyAvailable,

		DailyQuestsRefresh,

		AggressivePackExpired,

		LoyaltyProgramExpired,

		AddedNewRaidLocations
	}
}
