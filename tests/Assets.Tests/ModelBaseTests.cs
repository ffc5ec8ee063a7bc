/*
 * Checks two parts of the static game model. The first is how alliance city resource packs are
 * sorted by kind and looked up by price. The second is how positions inside a map block are
 * classed as raid or global locations. Each test builds its own inputs, and the tests share no
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Common;
using Xunit;

namespace Assets.Tests
{
    public class ModelBaseTests
    {
        /// <summary>
        /// Builds a pack priced in gold money. As the assertions below expect, a zero cash or
        /// tech-point amount keeps the pack out of that kind's list.
        /// </summary>
        private static AllianceResourcesPack Pack(double price, double cash, double techPoints)
        {
            return new AllianceResourcesPack { Price = Resources.FromGoldMoney(price), Resources = new AllianceResources(cash, techPoints) };
        }

        [Fact]
        public void ResourcePacksFromStaticDataAreFoundByKindAndExactPrice()
        {
            // One pack of cash, one of tech points, one of both.
            var data = new StaticAllianceCityData { ResourcePacks = new List<AllianceResourcesPack> { Pack(10, 100, 0), Pack(20, 0, 50), Pack(30, 100, 50) } };

            // A pack of both kinds is offered under each kind.
            Assert.Equal(new double[] { 10, 30 }, data.GetCashPacks().Select(p => p.Price.GoldMoney));
            // The lists keep the source order, so the mixed 30-gold pack comes after the
            // single-kind one.
            Assert.Equal(new double[] { 20, 30 }, data.GetTechPointsPacks().Select(p => p.Price.GoldMoney));

            // A purchase names one kind and the price it was shown; both must match exactly.
            Assert.Same(data.ResourcePacks[0], data.GetResourcePack(Resources.FromGoldMoney(10), (int)AllianceResourcePackType.Cash));
            // The 30-gold pack holds cash and is listed by GetCashPacks. Even so, a Cash lookup at
            // its price is expected to find nothing.
            Assert.Null(data.GetResourcePack(Resources.FromGoldMoney(30), (int)AllianceResourcePackType.Cash));
            // No pack costs 11, and the lookup must not fall back to a nearby price.
            Assert.Null(data.GetResourcePack(Resources.FromGoldMoney(11), (int)AllianceResourcePackType.Cash));
        }

        [Fact]
        public void MapLocationsRepeatEveryBlockOnNegativeCoordinates()
        {
            // Visits every cell of one block, from 0 to MapBlock.Size - 1 on each axis.
            for (var x = 0; x < MapBlock.Size; x++)
                for (var y = 0; y < MapBlock.Size; y++)
                {
                    // The shifted cell lies one block left and two blocks down, so both
                    // coordinates are negative. The classification must repeat with period
                    // MapBlock.Size there too: cell (0, 0) must match (-Size, -2 * Size).
                    Assert.Equal(MapBlockLocationUtils.IsRaidLocationPos(x, y), MapBlockLocationUtils.IsRaidLocationPos(x - MapBlock.Size, y - 2 * MapBlock.Size));
                    Assert.Equal(MapBlockLocationUtils.IsGlobalLocationPos(x, y), MapBlockLocationUtils.IsGlobalLocationPos(x - MapBlock.Size, y - 2 * MapBlock.Size));
                    // No cell may be both a raid and a global location.
                    Assert.False(MapBlockLocationUtils.IsRaidLocationPos(x, y) && MapBlockLocationUtils.IsGlobalLocationPos(x, y));
                }
        }
    }
}
