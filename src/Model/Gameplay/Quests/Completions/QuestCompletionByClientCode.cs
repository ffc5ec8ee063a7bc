/*
 * Client-side quest completion codes; explicit anchors such as 5, 19, 30, 110 and 140 each start
 * an implicit run, and None is 0.
 */
namespace Assets.Model.Gameplay.Quests.Completions
{
	public enum QuestCompletionByClientCode
	{
		None,

		OpenAchievements = 5,

		OpenRatings,

		OpenProfile,

		OpenMail,

		OpenAdviser,

		OpenFullScreen,

		OpenHelp = 19,

		OpenBlackMarket,

		OpenUserDemo = 30,

		OpenUserBeginner,

		OpenUserEnemy,

		OpenSceneObject = 50,

		OpenTreasure = 60,

		AddKnownUser = 100,

		LikeFacebook = 110,

		/// <summary>
		/// The group-join members follow LikeFacebook as 111 to 113.
		/// </summary>
		JoinGroupOdnoklassniki,

		JoinGroupMailRu,

		JoinGroupVk,

		CreateGlobalId = 140,

		/// <summary>
		/// The members from here to OpenAllianceCity follow CreateGlobalId as 141 to 144.
		/// </summary>
		CreateFacebookId,
		Skipped,
		OpenBattleReport,
		OpenAllianceCity,

		// The number is this build's choice; no copy holds it.
		OpenBattle = 200
	}
}
