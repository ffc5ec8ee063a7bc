using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BoostItems
{
    /// <summary>
    /// Boost row of the my-items list: besides the duration it shows how much the boost shortens
    /// a construction.
    /// </summary>
    public class BlackMarketBoostItemExtendedContext : BlackMarketBoostItemContext
    {
        public readonly StringProperty Acceleration = new StringProperty();

        protected override void SetParameters(UserReadContext user)
        {
            base.SetParameters(user);
            if (BaseItem.BoostData != null)
                Acceleration.Set(BlackMarketItemHelper.GetConstructionTimeAcceleration(BaseItem));
        }
    }
}
