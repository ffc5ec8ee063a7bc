/*
 * Holds the user's black-market purchase counters, bought items and pack counts as one serialized
 * block. Update replaces every field with the values from another instance and queues ItemsChanged
 * once. CalcHash folds the same eight fields into a single int.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Shop.BlackMarket
{
    public class UserBlackMarketData : IUpdatable<UserBlackMarketData>
    {
        [Json("sc")]
        public int StrategyTroopsPurchasesCount;

        [Json("tc")]
        public int TroopsPurchasesCount;

        [Json("dc")]
        public int DrawingsPurchasesCount;

        [Json("bc")]
        public int BuildingsPurchasesCount;

        [Json("cc")]
        public int CaravansCapacityPurchasesCount;

        [Json("a")]
        public Dictionary<int, int> BoughtCountBySceneObjectTypeId;

        [Json("by")]
        public List<UserBlackMarketItem> BlackMarketItems;

        // Owned pack items by BlackMarketPackType; the key "pk" is this build's choice (no copy holds it).
        [Json("pk")]
        public Dictionary<int, int> CountByBlackMarketPackType;

        /// <summary>
        /// Assigns the dictionaries and the list by reference, so after this call they are the same
        /// collection objects that other holds.
        /// </summary>
        public void Update(UserEditContext user, UserBlackMarketData other)
        {
            StrategyTroopsPurchasesCount = other.StrategyTroopsPurchasesCount;
            TroopsPurchasesCount = other.TroopsPurchasesCount;
            DrawingsPurchasesCount = other.DrawingsPurchasesCount;
            BuildingsPurchasesCount = other.BuildingsPurchasesCount;
            CaravansCapacityPurchasesCount = other.CaravansCapacityPurchasesCount;
            BoughtCountBySceneObjectTypeId = other.BoughtCountBySceneObjectTypeId;
            BlackMarketItems = other.BlackMarketItems;
            CountByBlackMarketPackType = other.CountByBlackMarketPackType;
            // Queued only once, after every field has been replaced.
            user.BlackMarket.ItemsChanged.Enqueue();
        }

        public int CalcHash()
        {
            // Each step multiplies the running value by 397 and XORs in the next field. Int
            // overflow wraps unless checked arithmetic is enabled. For example, counts of 1 and 2
            // give 1*397 ^ 2 = 399.
            var result = StrategyTroopsPurchasesCount;

            result = result*397 ^ TroopsPurchasesCount;
            result = result*397 ^ DrawingsPurchasesCount;
            result = result*397 ^ BuildingsPurchasesCount;
            result = result*397 ^ CaravansCapacityPurchasesCount;
            // Each dictionary entry contributes (key*397) ^ value, and UpdatableUtils combines
            // these entries into one value for the field.
            result = result * 397 ^ UpdatableUtils.CalcHash(BoughtCountBySceneObjectTypeId, kvp => (kvp.Key*397) ^ kvp.Value);
            result = result * 397 ^ UpdatableUtils.CalcHash(BlackMarketItems, item => item.GetHashCode());
            result = result * 397 ^ UpdatableUtils.CalcHash(CountByBlackMarketPackType, kvp => (kvp.Key*397) ^ kvp.Value);

            return result;
        }
    }
}
