#if WEB_IN_BUILD
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Assets.Model;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using GameServerStub;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// The start, played once for the tests that need the program running (the engine allows one
    /// AppView and one main thread a process): the player loop on its own thread against the
    /// stand-in server on a free port.
    /// </summary>
    public sealed class StartFixture : IDisposable
    {
        public readonly StubServer Server = new StubServer();
        private readonly ManualResetEventSlim _mainScene = new ManualResetEventSlim();
        private readonly Thread _player;

        public StartFixture()
        {
            Server.Start();
            AppViewModel.OnSceneLoaded += () =>
            {
                if (AppViewModel.CurrentScene == SceneId.Main)
                    _mainScene.Set();
            };
            string port = Server.Port.ToString(CultureInfo.InvariantCulture);
            _player = new Thread(() => Player.Program.Run(port, 0, 300)) { IsBackground = true };
            _player.Start();
        }

        /// <summary>
        /// Runs the action on the player's main thread in its next frame and waits for it.
        /// </summary>
        public void OnMainThread(Action action)
        {
            Assert.True(_mainScene.Wait(TimeSpan.FromSeconds(60)), "the start did not reach the main scene");
            var done = new ManualResetEventSlim();
            Exception error = null;
            AppViewModel.CallOnNextFrame(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void Dispose()
        {
            UnityEngine.Application.Quit();
            _player.Join(TimeSpan.FromSeconds(10));
            Server.Dispose();
        }
    }

    [CollectionDefinition("Start")]
    public class StartCollection : ICollectionFixture<StartFixture>
    {
    }

    [Collection("Start")]
    public class StartTests
    {
        private readonly StartFixture _start;

        public StartTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// AppView's start signs a new user in against the stand-in, loads static and user data
        /// and switches to the main scene, where the user the server made is the program's user
        /// and its buildings are typed from the server's static data.
        /// </summary>
        [Fact]
        public void NewUserSignsInAndReachesTheMainScene()
        {
            string sectorName = null;
            string[] buildings = null;
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                {
                    sectorName = user.Sector.Name;
                    buildings = user.Sector.GetActiveBuildings().Select(b => b.Type.Name.Value).ToArray();
                }
            });

            var served = _start.Server.Methods.UserGameData;
            Assert.Equal(SceneId.Main, AppViewModel.CurrentScene);
            Assert.Equal(served.Sector.Name, sectorName);
            Assert.Contains("Command Center", buildings);
            Assert.Contains("Warehouse", buildings);
        }
    }
}
#endif
