/*
 * Two completion states, InProgress 0 and Completed 9; values 1 to 8 match none.
 */
namespace Assets.Model.Gameplay.Quests.Completions
{
	public enum QuestCompletionStateId
	{
		InProgress,

		Completed = 9
	}
}
