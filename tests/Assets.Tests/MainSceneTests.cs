#if WEB_IN_BUILD
using Assets.ViewModel;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Stormfall.Controls.MainScene;
using Assets.ViewModel.Stormfall.Controls.MainScene.Sector;
using Xunit;

namespace Assets.Tests
{
    [Collection("Start")]
    public class MainSceneTests
    {
        private readonly StartFixture _start;

        public MainSceneTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// The main scene's root view (the game's, as the player's scene table names it) hands the
        /// view model its context with the game's sector, opens the sector, and in its Start
        /// starts the tutorial manager on the signed-in user.
        /// </summary>
        [Fact]
        public void MainSceneViewTakesTheSceneOverWithTheSectorOpen()
        {
            MainSceneContext context = null;
            _start.WaitFor(() => (context = AppViewModel.MainScene.TryGetContext()) != null && context.Wizard.Initialized, "MainSceneView.Start to run");

            Assert.IsType<StormfallMainSceneContext>(context);
            Assert.IsType<StormfallSectorContext>(context.Sector);
            Assert.True(context.SectorActive.Value);
        }
    }
}
#endif
