/*
 * Serialized first deposit completion detail: the current deposit count, a show-on-login flag and
 * a weight.
 */
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByFirstDeposit
	{
		[JsonProperty("c")] public int CurrentDepositCount;
		[JsonProperty("s")] public bool ShowOnLogin;
		[JsonProperty("w")] public int Weight;
	}
}
