/*
 * Serialized completion detail naming a drawing id and a part number.
 */
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByDrawingOrTechnology
	{
		[JsonProperty("i")] public int DrawingId;

		[JsonProperty("l")] public int Part;
	}
}
