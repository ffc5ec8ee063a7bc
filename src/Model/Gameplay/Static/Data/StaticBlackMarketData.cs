/*
 * One part of the static black market settings read from JSON: purchase limits, minimal user
 * levels, troop and building offers, boosts and the item list. Cache() must run after loading,
 * because it fills the id lookup used by GetType and the index fields marked JsonSkip, which stay
 * null until then. BlackMarketItemsByTypeId is instead built lazily on first read and never
 * rebuilt.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Serialization;

using System;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
namespace Assets.Model.Gameplay.Static.Data
{
	public partial class StaticBlackMarketData
	{
		[Json("l")]
		public Dictionary<int, int> TotalLimitByDefensiveBuildingTypeId;

		[Json("sc")]
		public int StrategyTroopsPurchasesDailyLimit;

		[Json("bc")]
        public int BuildingsPurchasesDailyLimit;

        [Json("ls")]
        public int StrategyTroopsMinimalUserLevel;

        [Json("lt")]
        public int TroopsMinimalUserLevel;

        [Json("ld")]
        public int DrawingsMinimalUserLevel;

        [Json("lb")]
        public int BuildingsMinimalUserLevel;

        [Json("lm")]
        public int MissilesMinimalUserLevel;

        [Json("t")]
        public Dictionary<int, int> PriceByTechnologyId;

		[Json("a")]
		public BlackMarketTroopsType[] TroopTypes;

		[Json("b")]
		public int[][] DefensiveBuildingTypeIdsByLevel; 

		[Json("cd")]
		public List<int> ClosedDrawingsTechnologyIds;

		[Json("cc")]
		public List<CaravansCapacityBoostType> CaravansCapacityBoosts;

		[Json("eu")]
		public List<ExtraFavoriteUsersBoostType> ExtraFavoriteUsersBoosts;

		[Json("rc")]
		public List<ResourceConsumptionBonusBoostType> ResourceConsumptionBoosts;

		[Json("s")]
		public int SkillPointBlackCrystalPrice;

		[Json("i")]
		public List<BlackMarketItem> Items;

        [Json("il")]
        public Dictionary<int, int> ItemsPerLevel; 

        [JsonSkip]
        private Dictionary<int, BlackMarketItem> _itemById;

		/// <summary>
		/// The initializers set 20 as the starting value, which remains if deserialization does not
		/// assign the field.
		/// </summary>
		[Json("tc")]
		public int TroopsPurchasesDailyLimit = 20;

		[Json("dc")]
		public int DrawingsPurchasesDailyLimit = 20;

		public BlackMarketItem GetType(int typeId)
		{
			BlackMarketItem type;
			// Returns null for an unknown id. Before Cache() runs, _itemById is null and this
			// throws.
			_itemById.TryGetValue(typeId, out type);
			return type;
		}

        public void Cache()
        {
            // Each call replaces all four indexes, so calling it again rebuilds them from the
            // current Items.
            _itemById = new Dictionary<int, BlackMarketItem>();
            InventoryKeyByTierAndRareness = new Dictionary<int, Dictionary<int, BlackMarketItem>>();
            InventoryChestsByTechnology = new Dictionary<int, List<BlackMarketItem>>();
            AdditionalWorkersIds = new List<int>();

            BlackMarketItem type;
            for (int i = 0; i < Items.Count; i++)
            {
                type = Items[i];
                // Dictionary.Add throws on a duplicate item id, so ids in Items must be unique.
                _itemById.Add(type.Id, type);
                if (type.ConstructionWorkersData != null)
                {
                    AdditionalWorkersIds.Add(type.Id);
                }

                // Simple inventory keys are filed by required technology, then by rareness cast to
                // int. A second key with the same pair makes Add throw.
                if (type.InventoryKeyData != null && !type.IsComplex)
                {
                    int reqTech = type.InventoryKeyData.RequiredTechnology;
                    var rareness = type.InventoryKeyData.Rareness;
                    if (!InventoryKeyByTierAndRareness.ContainsKey(reqTech))
                    {
                        InventoryKeyByTierAndRareness.Add(reqTech, new Dictionary<int, BlackMarketItem> { { (int) rareness, type } });
                    }
                    else
                    {
                        InventoryKeyByTierAndRareness[reqTech].Add((int) rareness, type);
                    }
                }
                else if (type.IsInventoryChestItem)
                {
                    // Reached only for items not filed as simple keys, so a complex item with key
                    // data can still be grouped here as a chest.
                    int reqTech = GetInventoryChestRequiredTechnology((BlackMarketItemId)type.Id);
                    if (!InventoryChestsByTechnology.ContainsKey(reqTech))
                    {
                        // The first chest for a technology starts its list, and later ones are
                        // appended in Items order.
                        InventoryChestsByTechnology.Add(reqTech, new List<BlackMarketItem> { type });
                    }
                    else
                    {
                        InventoryChestsByTechnology[reqTech].Add(type);
                    }
                }
            }
        }

        [Json("dp")]
        public double DiscountPercent;

        /// <summary>
        /// Ids of items that carry ConstructionWorkersData, filled by Cache().
        /// </summary>
        [JsonSkip]
        public List<int> AdditionalWorkersIds;

        [JsonSkip]
        public Dictionary<int, Dictionary<int, BlackMarketItem>> InventoryKeyByTierAndRareness;

        [JsonSkip]
        public Dictionary<int, List<BlackMarketItem>> InventoryChestsByTechnology;

        [JsonSkip] private Dictionary<int, List<BlackMarketItem>> _blackMarketItemsByTypeId = null;

        public Dictionary<int, List<BlackMarketItem>> BlackMarketItemsByTypeId
        {
            // Built once on first read, so later changes to Items or calls to Cache() do not
            // refresh it.
            get { return _blackMarketItemsByTypeId ?? (_blackMarketItemsByTypeId = CreateTypeIdsDictionary()); }
        }

        /// <summary>
        /// Maps the Uncommon, Rare and Epic chests of each tier to one fixed technology id. Any
        /// other item id throws, so every item flagged as an inventory chest must be one of these
        /// twelve.
        /// </summary>
        private int GetInventoryChestRequiredTechnology(BlackMarketItemId typeId)
        {
            switch (typeId)
            {
                case BlackMarketItemId.InventoryChestTier1Uncommon:
                case BlackMarketItemId.InventoryChestTier1Rare:
                case BlackMarketItemId.InventoryChestTier1Epic:
                    return 1058; 
                case BlackMarketItemId.InventoryChestTier2Uncommon:
                case BlackMarketItemId.InventoryChestTier2Rare:
                case BlackMarketItemId.InventoryChestTier2Epic:
                    return 1062;
                case BlackMarketItemId.InventoryChestTier3Uncommon:
                case BlackMarketItemId.InventoryChestTier3Rare:
                case BlackMarketItemId.InventoryChestTier3Epic:
                    return 1065;
                case BlackMarketItemId.InventoryChestTier4Uncommon:
                case BlackMarketItemId.InventoryChestTier4Rare:
                case BlackMarketItemId.InventoryChestTier4Epic:
                    return 1070;
                default: throw new ArgumentException("Unknown tier for inventory chest");
            }
        }

        Dictionary<int, List<BlackMarketItem>> CreateTypeIdsDictionary()
        {
            Dictionary<int, List<BlackMarketItem>> dict = new Dictionary<int, List<BlackMarketItem>>();
            // Starts with one empty list per BlackMarketItemTypeId value, so every type has an
            // entry even with no items.
            var itemTypeIds = Enum.GetValues(typeof(BlackMarketItemTypeId)) as int[];
            foreach (var typeId in itemTypeIds)
            {
                dict.Add(typeId, new List<BlackMarketItem>());
            }
            foreach (var timeSkipItem in Items)
            {
                // Items keep their Items order within each list.
                dict[(int) timeSkipItem.ItemTypeId].Add(timeSkipItem);
            }
            return dict;
        }
	}
}
