/*
 * Building completion detail plus the check run when a building of a given SotId and level
 * appears. For each matching completion, the check either recounts the sector's buildings or
 * increments the completion's own counter, then compares the result with CountRequired.
 */
using System;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByBuilding
	{
		[JsonProperty("i")] public int SotId;

		[JsonProperty("l")] public int Level;

		[JsonProperty("r")] public int CountRequired;

		[JsonProperty("b")] public int CountBuilt;

		public static void TryComplete(UserEditContext user, int sotId, int level)
		{
			user.Quests.TryCompleteQuestCompletions(completion =>
			                                        	{
			                                        		var byBuilding = completion.ByBuilding;
			                                        		// Matches the same SotId at the required level or
			                                        		// higher. For example, required level 3 matches a
			                                        		// built level 3 or 5 but not 2.
			                                        		if (byBuilding == null || byBuilding.SotId != sotId || byBuilding.Level > level) return false;

			                                        		// A negative CountBuilt means the existing matching
			                                        		// buildings are recounted each time and the counter
			                                        		// is left as is. Otherwise it grows by one per call,
			                                        		// so 2 of 3 becomes 3 and completes.
			                                        		var countBuilt = byBuilding.CountBuilt < 0
			                                        		                 	? user.Sector.GetBuildings(sotId, level).Count()
			                                        		                 	: ++byBuilding.CountBuilt;
			                                        		return countBuilt >= byBuilding.CountRequired;
			                                        	});
		}
	}
}
