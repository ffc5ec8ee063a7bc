/*
 * Checks that a deep link's query parameters are read into typed fields with their percent-escapes
 * decoded, and that a link without a query leaves every field at its default.
 */
using Assets.Model.Base.Gameplay.DeepLinking;
using Xunit;

namespace Assets.Tests
{
    public class DependenciesUrlTests
    {
        [Fact]
        public void DeepLinkReadsItsQueryDecoded()
        {
            var data = DeepLinkData.CreateFromUrlData("pl1://open?t=2&f=5&b=b17&c=old%40mail.com&e=new%2Bme%40mail.com&r=0");

            Assert.Equal(2, (int)data.Target);
            Assert.Equal(5, data.FormTarget);
            Assert.Equal("b17", data.BattleId);
            Assert.Equal("old@mail.com", data.CurrentEmail);
            Assert.Equal("new+me@mail.com", data.NewEmail);
            Assert.True(data.Restart);
            Assert.False(data.ClearPassword);

            // With no query at all, the absent keys give a null string and false flags.
            var bare = DeepLinkData.CreateFromUrlData("pl1://open");
            Assert.Null(bare.NewEmail);
            Assert.False(bare.Restart);
        }
    }
}
