/*
 * Serialized completion detail listing approved black market item ids and the action that counts
 * for them.
 */
using System.Collections.Generic;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByBlackMarketItem
	{
		[JsonProperty("i")] public List<int> ItemsApproved;
		
		[JsonProperty("a")] public BlackMarketItemAction Action;
	}
}
