namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// The kind of offer a black market item is; the shop lists items grouped by it.
    /// </summary>
    public enum BlackMarketItemTypeId
    {
        None = 0,
        ResourceItems,
        ResourceBoostItems,
        ResourceConsumptionItems,
        // The code indexes the items by type with 5 for the boosts (action panel) and 7 for the gem
        // extractors (ExtractGemHelper); the kinds between and after follow in this order.
        BoostItems = 5,
        GemChestItems,
        GemRemovalItems,
        VipActivatorItems,
        VipPointItems,
        SlotActivatorItems,
        ConstructionPointItems,
        EffectItems,
        InventoryKeyItems,
        UpgradePackItems,
        ResetDailyItems,
        SectorTeleportItems,
        AllianceCityTeleportItems,
        CancelUnitItems,
        AdditionalRaidLocationsItems,
    }
}
