/*
 * Daily quest kinds 1 to 3; the default value 0 matches none.
 */
namespace Assets.Model.Gameplay.Quests.Data
{
	public enum DailyQuestKind
	{
		Daily = 1,

		Alliance,

		Vip
	}
}
