/*
 * Serialized battle completion detail. It holds filters (attack flag, optional troops order,
 * success-only flag, optional minimum user level) and progress for robberies, gathered resources
 * and power points, each with an optional initial or target value.
 */
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByBattle
	{
		[JsonProperty("a")] public bool Attack;

		[JsonProperty("o")] public TroopsOrderId? OrderId;

		[JsonProperty("s")] public bool SuccessfulOnly;

		[JsonProperty("n")] public int? MinDemandedUserLevel;

		[JsonProperty("c")] public int RobberyCount;

		[JsonProperty("i")] public int? InitialRobberyCount;

		[JsonProperty("p")] public double GotResources;

		[JsonProperty("r")] public double? TargetResources;

		[JsonProperty("l")] public long LeftPowerPoints;

		[JsonProperty("t")] public long? TargetPowerPoints;
	}
}
