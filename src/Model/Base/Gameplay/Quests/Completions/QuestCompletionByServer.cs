/*
 * Serialized completion detail carrying only a server completion code.
 */
using JsonProperty = Assets.Serialization.JsonAttribute;
using Assets.Model.Gameplay.Quests.Completions;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByServer
	{
		[JsonProperty("c")] public QuestCompletionByServerCode Code;
	}
}
