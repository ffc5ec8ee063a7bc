/*
 * User ratings take 1 to 7 and alliance ratings 10 to 15; the default 0 matches none.
 */
namespace Assets.Model.Gameplay.Ratings
{
	public enum RatingType
	{
		UserAttacker = 1,

		UserDefender,

		UserRobber,

		UserOccupant,

		UserRaids,

		UserOccupantResources,

		UserPvPAllTime,

		AllianceLevel = 10,

		AllianceTerritory,

		AllianceChallenges,

		AllianceWars,

		AllianceInfluence,

		AlliancePureTerritory
	}
}
