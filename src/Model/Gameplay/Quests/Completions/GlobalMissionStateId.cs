/*
 * Global mission states: InProgress is 0 and the default, then Won 1, Lost 2.
 */
namespace Assets.Model.Gameplay.Quests.Completions
{
	public enum GlobalMissionStateId
	{
		InProgress,

		Won,

		Lost
	}
}
