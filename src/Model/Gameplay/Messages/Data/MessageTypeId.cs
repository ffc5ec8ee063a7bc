/*
 * Message type ids grouped by tens: each group opens on an explicit multiple of ten and later
 * members count up by one from it, so inserting a member mid-group shifts the rest.
 */
namespace Assets.Model.Gameplay.Messages.Data
{
	public enum MessageTypeId
	{
		UserMessage = 10,

		BattleResult = 20,

		/// <summary>
		/// ReinforcmentArrived is 21 and TroopsSentBack 22.
		/// </summary>
		ReinforcmentArrived,

		TroopsSentBack,

		ResourcesArrived = 30,

		TechnologyResearched = 40,

		DrawingPartResearched,

		DrawingPartArrived,

		ClanInvited = 50,

		ClanAccepted,

		ClanDeclined,

		ClanCancelled,

		AllianceInvited = 60,

		/// <summary>
		/// AllianceRequestAccepted through AllianceMemberDeleted take 61 to 69, filling this group.
		/// </summary>
		AllianceRequestAccepted,

		AllianceRequestDeclined,

		AllianceRemoved,

		AllianceRankChanged,

		AllianceAchievementCompleted,

		AllianceGlobalMessage,

		AllianceMemberAdded,

		AllianceMemberRankChanged,

		AllianceMemberDeleted,

		RaidLocationAdded = 70,

		WeeklyRatingWinners = 80,

		AllianceDiplomaticStateOffered = 90,

		/// <summary>
		/// The diplomatic-state members run 90 to 97, leaving 98 and 99 before VipStatusSet at 100.
		/// </summary>
		AllianceDiplomaticStateChanged,

		AllianceDiplomaticStateCancelled,

		AllianceDiplomaticStateTermination,

		AllianceDiplomaticStateTerminationCancelled,

		AllianceDiplomaticStateTerminationConfirmed,

		AllianceDiplomaticStateTerminated,

		AllianceDiplomaticEventStateTerminated,

		VipStatusSet = 100,

		GlobalMissionRating = 110,

		PvPRating = 120,

		ElderPlayerReturned,

		AllianceAcceptedHelpMessage = 130,

		/// <summary>
		/// The members from here to AllianceCityDeleted run implicitly from 131 to 140, below the
		/// explicit 150.
		/// </summary>
		VipContinuationSucceded,

		VipContinuationFailed,
		DynamicMineTargetMineCantBeAttacked,
		TeleportationTargetIsInactive,
		TeleportationTargetHasMoved,
		TeleportationSucceeded,
		TeleportationFailed,
		DynamicMineResourcesArrived,
		AllianceCityUnitsMoveBack,
		AllianceCityDeleted,

		// The numbers below are this build's choice; no copy holds them.
		AllianceCityBuyResourcesResult = 150,
		AllianceCityUpgradeStart = 151,
		AllianceCityTechnologyUpgradeStart = 152
	}
}
