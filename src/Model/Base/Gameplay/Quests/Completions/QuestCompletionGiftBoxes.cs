/*
 * Counts required and gathered gift boxes for a quest completion, with a shallow clone.
 */
using Assets.Model.Base.Gameplay.Quests.Data;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionGiftBoxes
	{
		[LsJson("r")]
		public long CountRequired;

		[LsJson("b")]
		public long CountGathered;

		public QuestCompletionGiftBoxes ClonePrototype()
		{
			// MemberwiseClone copies both count fields into a new, independent instance.
			return (QuestCompletionGiftBoxes) MemberwiseClone();
		}
	}
}
