/*
 * Technology completion detail plus a check. A completion counts only on an exact SotId and level
 * match, and only while the user has that technology active.
 */
using JsonProperty = Assets.Serialization.JsonAttribute;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByTechnology
	{
		[JsonProperty("i")] public int SotId;

		[JsonProperty("l")] public int Level;

		public static void TryComplete(UserEditContext user, int typeId, int level)
		{
			user.Quests.TryCompleteQuestCompletions(completion =>
				{
					var byTechnology = completion.ByTechnology;
					// Unlike the building check, the level must be equal to the required one, not
					// merely reached.
					if (byTechnology == null || byTechnology.SotId != typeId || byTechnology.Level != level) return false;

					return user.Technologies.HasActiveTechnology(typeId, level);
				});
		}
	}
}
