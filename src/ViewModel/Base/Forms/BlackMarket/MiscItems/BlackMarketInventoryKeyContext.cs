namespace Assets.ViewModel.Base.Forms.BlackMarket.MiscItems
{
    /// <summary>
    /// Key that opens an inventory slot of the hero: bought, or used from storage.
    /// Bought and used like the blue light item.
    /// </summary>
    public class BlackMarketInventoryKeyContext : BlackMarketBlueLightItem
    {
    }
}
