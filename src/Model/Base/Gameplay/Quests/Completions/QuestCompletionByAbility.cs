/*
 * Serialized completion detail naming an ability id and a level.
 */
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByAbility
	{
		[JsonProperty("i")] public int AbilityId;
		[JsonProperty("l")] public int Level;
	}
}
