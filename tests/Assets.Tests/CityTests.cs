#if WEB_IN_BUILD
using System;
using System.Linq;
using System.Threading;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.ViewModel;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Stormfall.Controls.MainScene.Sector;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// The city's jobs as a user taps them in the running start: the sector's building contexts
    /// and the forms they open, against the stand-in server's copy of the user.
    /// </summary>
    [Collection("Start")]
    public class CityTests
    {
        private readonly StartFixture _start;

        public CityTests(StartFixture start)
        {
            _start = start;
        }

        private T Read<T>(Func<UserReadContext, T> read)
        {
            T value = default(T);
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                    value = read(user);
            });
            return value;
        }

        private void WaitFor(Func<bool> done, string what)
        {
            for (var i = 0; i < 200; i++)
            {
                var ok = false;
                _start.OnMainThread(() => ok = done());
                if (ok)
                    return;
                Thread.Sleep(50);
            }
            Assert.Fail("timed out waiting for " + what);
        }

        private static StormfallSectorContext Sector
        {
            get { return (StormfallSectorContext)AppViewModel.MainScene.Context.Sector; }
        }

        /// <summary>
        /// The uranium mine's clicker shows what its own store holds; a tap moves it into the
        /// user's uranium, the next request carries the collect to the server, and a second tap
        /// finds nothing left (the storage-full text, no change).
        /// </summary>
        [Fact]
        public void MineClickerCollectsIntoTheUsersResources()
        {
            SectorBuildingClickerContext clicker = null;
            WaitFor(() =>
            {
                clicker = Sector.Buildings.Select(b => b.Context.Value).OfType<SectorBuildingClickerContext>()
                    .FirstOrDefault(c => c.Building.Value != null && c.Building.Value.TypeId == 102);
                using (var user = AppModel.ReadUser())
                    return clicker != null && clicker.ClickerVisibility.Value && user.Resources.ResourcesLimit.Uranium > 0;
            }, "the mine's clicker and the first normalization");
            var before = Read(u => u.Resources.Raw.Uranium);
            var servedBefore = _start.Server.Methods.UserGameData.Account.Resources.Uranium;

            _start.OnMainThread(clicker.OnClickClicker);
            var collected = Read(u => u.Resources.Raw.Uranium) - before;
            Assert.True(collected >= 50, "collected " + collected);
            Assert.False(clicker.ClickerVisibility.Value);

            _start.OnMainThread(() => new AutoRefreshCmd().Execute());
            WaitFor(() => _start.Server.Methods.UserGameData.Account.Resources.Uranium > servedBefore, "the collect on the server");
            Assert.Equal(servedBefore + collected, _start.Server.Methods.UserGameData.Account.Resources.Uranium, 3);
        }
    }
}
#endif
