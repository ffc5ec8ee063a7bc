/*
 * Quest categories set on multiples of ten from 0 to 170, some followed implicitly, e.g. GiftBoxes
 * 31.
 */
namespace Assets.Model.Gameplay.Quests.Data
{
	public enum QuestCategoryId
	{
		None = 0,

		Wizard = 5,

		WizardProgress,

		Construction = 10,

		Gift = 30,

		GiftBoxes,

		GiftDiscount,

		Raid = 40,

		GlobalMission = 50,

		FirstDeposit = 60,

		OneTimeDiscount,

		Mines = 70,

		Features = 80,

		Treasure = 90,

		RaidStory = 100,

		Farming = 110,

		Achievement = 120,

		PvP = 130,

		Daily = 140,

		Tutorial = 150,

		Military = 160,

		Research = 170,
		/// <summary>
		/// DragonAbilityResearch, Robbery and DynamicMine follow Research as 171 to 173.
		/// </summary>
		DragonAbilityResearch,
		Robbery,
		DynamicMine
	}
}
