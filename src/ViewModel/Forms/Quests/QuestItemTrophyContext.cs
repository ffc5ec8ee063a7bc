/*
 * Holds one trophy context and one visibility flag for each of six reward kinds (experience,
 * resources, resource boost, time boost, troops and skill points), plus a ShowRewards flag. All
 * are readonly fields created with the object, so a view binds to fixed instances whose values
 * change in place.
 */
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.Quests
{
	public class QuestItemTrophyContext : SimpleContext
	{
		public readonly BoolProperty ExperienceVisibility = new BoolProperty();

		public readonly BoolProperty ResourcesVisibility = new BoolProperty();

		public readonly BoolProperty ResourcesBoostVisibility = new BoolProperty();

		public readonly BoolProperty TimeBoostVisibility = new BoolProperty();

		public readonly BoolProperty TroopsVisibility = new BoolProperty();

		public readonly BoolProperty SkillPointsVisibility = new BoolProperty();

		public readonly TrophyItemContext ExperienceTrophy = new TrophyItemContext();

		public readonly TrophyItemContext ResourcesTrophy = new TrophyItemContext();

		public readonly TrophyItemContext ResourcesBoostTrophy = new TrophyItemContext();

		public readonly TrophyItemContext TimeBoostTrophy = new TrophyItemContext();

		public readonly TrophyItemContext TroopsTrophy = new TrophyItemContext();

		public readonly TrophyItemContext SkillTrophy = new TrophyItemContext();

		/// <summary>
		/// An overall flag kept apart from the six per-kind visibility flags.
		/// </summary>
		public readonly BoolProperty ShowRewards = new BoolProperty();

		private void Set(QuestBonuses bonuses)
		{
		}
	}
}
