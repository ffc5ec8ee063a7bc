using Assets.Model.Gameplay.Common;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Data
{
    public static class BlackMarketItemPrice
    {
        /// <summary>The price for this user, with the running discounts applied.</summary>
        public static Resources GetPrice(this BlackMarketItem item, UserReadContext user)
        {
            return user.Shop.GetBlackMarketItemPrice(item);
        }
    }
}
