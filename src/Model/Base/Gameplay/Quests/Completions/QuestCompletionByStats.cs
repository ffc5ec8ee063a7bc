/*
 * Serialized statistics completion detail: the stats type, an achievement id, the required value,
 * and the current and maximum level.
 */
using JsonProperty = Assets.Serialization.JsonAttribute;
using Assets.Model.Gameplay.Quests.Completions;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByStats
	{
		[JsonProperty("t")] public StatsTypeId StatsTypeId;

		[JsonProperty("g")] public int GameCenterAchievementId;

		[JsonProperty("v")] public double ValueRequired;

		[JsonProperty("l")] public int Level;

		[JsonProperty("m")] public int MaxLevel;
	}
}
