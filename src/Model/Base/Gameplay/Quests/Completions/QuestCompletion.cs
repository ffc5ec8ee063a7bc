/*
 * A serializable quest completion condition: a state id plus one nullable detail object for each
 * kind of condition, each under a short JSON key. The checks in this document tell the kind apart
 * by which field is set. The building, technology and troops checks return false when their field
 * is null. The dynamic mine check reads only the first completion's DynamicMine. The client lookup
 * reads ByClient directly on client states.
 */
using JetBrains.Annotations;
using Assets.Model.Gameplay.Quests.Completions;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletion
	{
		/// <summary>
		/// The only non-nullable member. The client lookup skips a state that is not in progress
		/// before it inspects that state's completions.
		/// </summary>
		[JsonProperty("s")] public QuestCompletionStateId StateId;

		[JsonProperty("c"), CanBeNull] public QuestCompletionByClient ByClient;

		[JsonProperty("b"), CanBeNull] public QuestCompletionByBuilding ByBuilding;

		[JsonProperty("t"), CanBeNull] public QuestCompletionByTechnology ByTechnology;

		[JsonProperty("d"), CanBeNull] public QuestCompletionByDrawingOrTechnology ByDrawingOrTechnology;

		[JsonProperty("p"), CanBeNull] public QuestCompletionByTroops ByTroops;

		[JsonProperty("m"), CanBeNull] public QuestCompletionByAbility ByAbility;

		[JsonProperty("e"), CanBeNull] public QuestCompletionByServer ByServer;

		[JsonProperty("f"), CanBeNull] public QuestCompletionByBattle ByBattle;

		[JsonProperty("o"), CanBeNull] public QuestCompletionRaidLocation RaidLocation;

		[JsonProperty("x"), CanBeNull] public QuestCompletionByStats ByStats;

		[JsonProperty("u"), CanBeNull] public QuestCompletionTournament Tournament;

		[JsonProperty("l"), CanBeNull] public QuestCompletionDaily Daily;

		[JsonProperty("h"), CanBeNull] public QuestCompletionByBlackMarketItem ByBlackMarketItem;

		[JsonProperty("i"), CanBeNull] public QuestCompletionByFirstDeposit ByFirstDeposit;
		
		[JsonProperty("n"), CanBeNull] public QuestCompletionDynamicMine DynamicMine;

		[JsonProperty("v"), CanBeNull] public QuestCompletionPvP PvP;

		[JsonProperty("g"), CanBeNull] public QuestCompletionGlobalMission GlobalMission;
	}
}
