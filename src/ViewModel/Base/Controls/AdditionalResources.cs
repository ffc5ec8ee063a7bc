/*
 * Collects the construction blocks and three kinds of black market packs a level requires. One
 * factory copies them from SaleableLevelInfo, the other from a single pack type and count.
 * ConstructionBlockPrice becomes ConstructionBlocks. Each required object marked as a black market
 * pack item is routed by its TypeId through SetAdditionalResourcesPacks. CheckAdditionalResources
 * tells whether any count is positive.
 */
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.ViewModel.Base.Controls
{
    public class AdditionalResources
    {
        public int ConstructionBlocks;
        public int UpgradeBuilding;
        public int UpgradeTechnology1;
        public int UpgradeTechnology2;

		public AdditionalResources(int constructionBlocks = 0, int upgradeBuilding = 0, int upgradeTechnology1 = 0, int upgradeTechnology2 = 0)
		{
			ConstructionBlocks = constructionBlocks;
		    UpgradeBuilding = upgradeBuilding;
		    UpgradeTechnology1 = upgradeTechnology1;
		    UpgradeTechnology2 = upgradeTechnology2;
		}

		public static AdditionalResources GetAdditionalResources(SaleableLevelInfo levelInfo)
		{
			var result = new AdditionalResources(0, 0, 0, 0);
			// A null level yields all zeros.
			if (levelInfo == null) return result;

			result.ConstructionBlocks = levelInfo.ConstructionBlockPrice;

			if (levelInfo.RequiredObjects != null)
			{
				// Counts are assigned, not summed, so two UpgradeBuilding entries of 2 and 3 leave
				// 3.
				foreach (var o in levelInfo.RequiredObjects.Where(o => o.RequiredType == RequiredType.BlackMarketPackItem))
				{
					result.SetAdditionalResourcesPacks((BlackMarketPackType)o.TypeId, o.Count);
				}
			}

			return result;
		}

		public static AdditionalResources GetAdditionalResources(BlackMarketPackType type, int count)
		{
			var result = new AdditionalResources(0, 0, 0, 0);
			result.SetAdditionalResourcesPacks(type, count);
			return result;
		}

		public void SetAdditionalResourcesPacks(BlackMarketPackType type, int count)
		{
			// Pack types other than these three are ignored.
			switch (type)
			{
				case BlackMarketPackType.UpgradeBuilding:
					UpgradeBuilding = count; break;
				case BlackMarketPackType.UpgradeTechnology1:
					UpgradeTechnology1 = count; break;
				case BlackMarketPackType.UpgradeTechnology2:
					UpgradeTechnology2 = count; break;
			}
		}

		public bool CheckAdditionalResources()
		{
			// Zero or negative counts count as absent.
			return ConstructionBlocks > 0 || UpgradeBuilding > 0 || UpgradeTechnology1 > 0 || UpgradeTechnology2 > 0;
		}
	}
}
