/*
 * Checks that construction items follow the same Resources arithmetic as other resources. It also
 * checks that static tower data finds unit slots by level index or by id and tells priced slots
 * from free ones.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Towers;
using Assets.Model.Gameplay.Static.Data;
using Xunit;

namespace Assets.Tests
{
    public class ModelcTests
    {
        [Fact]
        public void ConstructionItemsArePaidLikeTheOtherResources()
        {
            var price = Resources.FromType(ResourceTypeId.ConstructionItems, 2);
            var wallet = Resources.FromMoney(10);

            // Money does not pay for construction items.
            Assert.False(wallet.CanSubstract(price));
            // A price made from a single type reports that type.
            Assert.Equal(ResourceTypeId.ConstructionItems, price.ToResourcesType());

            // Subtracting the 2-item price below leaves 2, so this two-argument Add is expected to
            // leave 4.
            wallet.Add(price, price);
            Assert.True(wallet.CanSubstract(price));
            wallet.Substract(price);
            Assert.Equal(2, wallet.Clone().ConstructionItems);
            // The money is still 10, but the construction items make the wallets differ.
            Assert.NotEqual(Resources.FromMoney(10), wallet);
        }

        [Fact]
        public void TowerUnitSlotsAreFoundByTowerLevelAndOnlyPricedSlotsArePaid()
        {
            var free = new TowerUnitSlotInfo { Id = 1 };
            var paid = new TowerUnitSlotInfo { Id = 2, Price = Resources.FromGoldMoney(50) };
            var towerData = new StaticTowerData
            {
                TowerUnitSlotsByLevel = new[] { new List<TowerUnitSlotInfo> { free }, new List<TowerUnitSlotInfo> { free, paid } }
            };

            // Level index 0 (tower level 1) has no paid slot; the id is found at any level.
            Assert.Null(towerData.GetUnitSlot(0, 2));
            Assert.Same(paid, towerData.GetUnitSlot(1, 2));
            // An index past the last level gives null rather than throwing.
            Assert.Null(towerData.GetUnitSlot(2, 2));
            // Lookup by id searches every level.
            Assert.Same(paid, towerData.GetUnitSlotById(2));

            // The free slot has no price set.
            Assert.True(free.IsPayFree());
            Assert.True(paid.IsPaid());
        }
    }
}
