using System.Collections.Generic;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticBlackMarketData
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

		[Json("tc")]
		public int TroopsPurchasesDailyLimit = 20;

		[Json("dc")]
		public int DrawingsPurchasesDailyLimit = 20;

		/// <summary>
		/// Works only after Cache has run, since the map is not serialized.
		/// </summary>
		public BlackMarketItem GetType(int typeId)
		{
			BlackMarketItem type;
			_itemById.TryGetValue(typeId, out type);
			return type;
		}

		/// <summary>
		/// Throws on a duplicate item id.
		/// </summary>
		public void Cache()
		{
			_itemById = new Dictionary<int, BlackMarketItem>();

			foreach (var item in Items)
			{
				_itemById.Add(item.Id, item);
			}
		}
	}
}
