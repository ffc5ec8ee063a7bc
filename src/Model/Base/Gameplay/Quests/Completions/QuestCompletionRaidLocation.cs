/*
 * Serialized raid location completion detail: optional story and step, the maximum won location
 * level, optional location level and kind, and a count of locations left with its optional initial
 * count.
 */
using Assets.Model.Gameplay.Raids.Data;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionRaidLocation
	{
		public const int AnyLevel = -1;
		
		[JsonProperty("y")] public int? StoryId;

		[JsonProperty("p")] public int? StepId;

		[JsonProperty("l")]
		public int MaxDemandedWonLocationLevel;

		[JsonProperty("n")]
		public int? LocationLevel;

		[JsonProperty("o")] public RaidLocationKindId? LocationKindId;

		[JsonProperty("c")] public int? InitialLocationsCount;

		[JsonProperty("s")] public int LocationsLeft;
		
	}
}
