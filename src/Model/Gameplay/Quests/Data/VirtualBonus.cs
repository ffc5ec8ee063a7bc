/*
 * Pairs a preview bonus with how many more collected items the user needs to reach it.
 */
namespace Assets.Model.Gameplay.Quests.Data
{
	public class VirtualBonus
	{
		public long				DiffToNearestBonus;
		public QuestBonuses		NearestBonus;
	}
}
