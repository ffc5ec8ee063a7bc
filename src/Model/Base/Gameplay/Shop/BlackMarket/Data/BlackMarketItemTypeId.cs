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
        BoostItems,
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
