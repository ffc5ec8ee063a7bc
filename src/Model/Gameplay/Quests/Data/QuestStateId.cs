/*
 * Quest states: New 0, InProgress 5, Completed 9, and Opened follows as 10.
 */
namespace Assets.Model.Gameplay.Quests.Data
{
	public enum QuestStateId
	{
		New,

		InProgress = 5,

		Completed = 9,
		Opened
	}
}
