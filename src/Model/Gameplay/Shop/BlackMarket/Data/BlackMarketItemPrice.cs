using Assets.Model.Gameplay.Common;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Data
{
    public partial class BlackMarketItem
    {
        /// <summary>The price for this user, with the running discounts applied.</summary>
        public Resources GetPrice(UserReadContext user)
        {
            return user.Shop.GetBlackMarketItemPrice(this);
        }

        /// <summary>The price for the signed-in user.</summary>
        public Resources GetPrice()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return GetPrice(user);
            }
        }
    }
}
