using Assets.Dependencies.Storages;
using Assets.Model.Common.Settings;
using Xunit;

namespace Assets.Tests
{
    public class DependenciesCloudTests
    {
        private const string Key = "DependenciesCloudTests.Credentials";

        [Fact]
        public void CloudValuesStayApartFromLocalOnes()
        {
            CloudStorage.Init();
            var local = new LocalSettings();
            var cloud = new CloudSettings();

            local.SetString(Key, "local");
            cloud.SetString(Key, "cloud");
            Assert.Equal("local", local.GetString(Key));
            Assert.Equal("cloud", cloud.GetString(Key));

            cloud.DeleteAll();
            Assert.False(cloud.IsExist(Key));
            Assert.Equal("local", local.GetString(Key));
            local.DeleteKey(Key);
        }
    }
}
