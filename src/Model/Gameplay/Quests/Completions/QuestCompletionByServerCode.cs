/*
 * Server-side quest completion codes starting at 1; no member has the default value 0.
 */
namespace Assets.Model.Gameplay.Quests.Completions
{
	public enum QuestCompletionByServerCode
	{
		ChangeSectorName = 1,

		SaveWarcamp,

		AddClanMember = 5,

		SellDrawingPart = 11,

		/// <summary>
		/// ResurrectUnit is 12 and ResurrectFreeUnit 13, after SellDrawingPart at 11.
		/// </summary>
		ResurrectUnit,

		ResurrectFreeUnit,

		CreateOrAcceptTradingOffer = 15,

		SendTroopsUnit = 20,

		/// <summary>
		/// The run from SendTroopsUnit (20) goes to SendTroopsToBunker (29), before CreateAcademy
		/// at 31.
		/// </summary>
		SendTradingUnitWithResources,

		SendTradingUnitWithDrawing,

		RetrievedTroopsFromBunker,

		SentUnitToBunker,

		CaptureMine,

		CollectResourcesFromMine,

		CollectResourcesFromLocalStorage,

		CollectResourcesFromOccupiedSector,

		SendTroopsToBunker,

		CreateAcademy = 31,

		CraftGem,

		CreateAlliance,

		UserHeroItem = 35,

		UpgradeItem,

		UnsealItem
	}
}
