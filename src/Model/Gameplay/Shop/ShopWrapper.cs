/*
 * Adds a setter to the read-only shop price calculator so the owner can supply the per-troop-type
 * resurrection price table.
 */
using System.Collections.Generic;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using TroopsOrder = Assets.Model.Gameplay.Troops.TroopsOrder;

namespace Assets.Model.Gameplay.Shop
{
    public class ShopWrapper : ShopWrapperReadOnly
    {
        public ShopWrapper(User user, UserWrapper wrapper): base(user, wrapper)
        {
        }

        public void SerRessurectionPrices(Dictionary<TroopsTypeId, double> prices)
        {
            // Stored by reference, so later edits the caller makes to the dictionary change
            // resurrection prices.
            ResurrectionPrices = prices;
        }   
    }
}
