/*
 * Holds the prize and crystal price of a points-event step. It also adds that data to the partial
 * BlackMarketItem class as a member serialized under the "bl" key.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>The prize a points-event step gives.</summary>
    public class BluelightBonusData
    {
        [Json("p")] public UserPrize Prize;
        [Json("c")] public double PriceCrystals;
    }
}

namespace Assets.Model.Gameplay.Shop.BlackMarket.Data
{
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;

    public partial class BlackMarketItem
    {
        [Json("bl")]
        public BluelightBonusData BluelightBonusData;
    }
}
