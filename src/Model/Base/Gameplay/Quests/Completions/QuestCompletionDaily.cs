/*
 * Serialized daily quest completion detail holding only a duration in minutes.
 */
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionDaily
	{
		[JsonProperty("d")] public double DurationMinutes;
	}
}
