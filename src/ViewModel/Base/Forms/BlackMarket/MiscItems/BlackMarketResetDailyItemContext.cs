namespace Assets.ViewModel.Base.Forms.BlackMarket.MiscItems
{
    /// <summary>
    /// Offer that resets the daily quests: bought, bought and used at once, or used from storage.
    /// Bought and used like the blue light item.
    /// </summary>
    public class BlackMarketResetDailyItemContext : BlackMarketBlueLightItem
    {
    }
}
