namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	/// <summary>
	/// The categories of goods that the black market and the my-items forms open on and switch
	/// between, grouped by the tab that shows them.
	/// </summary>
	public enum Categories
	{
		// Items
		Boosts,
		VipItems,
		Teleports,
		MiscItems,
		InventoryKeys,
		BlueLightItem,
		GemChests,
		GemRemovals,
		ResetDailyItem,
		SpecialItems,
		UpgradeItems,
		// Troops
		AttackingTroops,
		// Hospital
		Hospital,
		// ProtoCrystals
		ProtoCrystals,
		// Resources
		ResourceItems,
		MoneyKits,
		UraniumKits,
		TitaniteKits,
		ConstructionItems,
		// Hero
		Artefacts,
		// My items
		ActiveItems,
		Activated,
		Time
	}
}
