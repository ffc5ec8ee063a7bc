/*
 * Rareness levels numbered 1 (Basic) to 5 (Epic); 0 matches none.
 */
namespace Assets.Model.Gameplay.Quests.Data
{
	public enum DailyQuestRareness
	{
		Basic = 1,

		Common,

		Uncommon,

		Rare,

		Epic
	}
}
