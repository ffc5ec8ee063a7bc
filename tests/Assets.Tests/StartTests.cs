#if WEB_IN_BUILD
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Assets.Model;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Login;
using Assets.Model.Gameplay.Users.Data;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Login;
using Assets.ViewModel.Base.Popups;
using Assets.Serialization.Json2;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Forms.AllianceDescription;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Ratings;
using Assets.ViewModel.Stormfall.Controls.MainScene.Sector;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.Views.Base.Popups;
using Assets.Views.Common;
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
            // The tests begin where the start leaves the user: in the main scene, signed in, with the
            // tutorial manager started (the tutorial it begins closes what is open then), and the
            // offer that the start opens by itself shown (a popup queued behind the tutorial's would
            // be dropped by a test's CloseAll).
            WaitForMainScene();
            WaitFor(() => User(u => u.Triggers.GetActivePromotion()?.State) != TriggerPromotionStateId.Init, "the start's offer");
            CloseTheStartsPopups();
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

        /// <summary>
        /// Runs the function on the player's main thread in its next frame and gives its result.
        /// </summary>
        public T OnMainThread<T>(Func<T> func)
        {
            T result = default(T);
            OnMainThread(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// Polls the condition in the player's frames, with a pause between, until it holds; the
        /// test fails when it has not held within 20 seconds.
        /// </summary>
        public void WaitFor(Func<bool> condition, string what)
        {
            for (var end = DateTime.UtcNow.AddSeconds(20); !OnMainThread(condition);)
            {
                if (DateTime.UtcNow > end)
                    Assert.Fail("timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The main scene with its user signed in and its tutorial manager started (the scene's
        /// root view starts it in its Start).
        /// </summary>
        public void WaitForMainScene()
        {
            WaitFor(() => AppViewModel.CurrentScene == SceneId.Main && AppModel.IsActive && AppViewModel.MainScene.TryGetContext() != null
                && AppViewModel.MainScene.TryGetContext().Wizard.Initialized, "the main scene");
        }

        /// <summary>
        /// Ends the running tutorial, as its popup's skip button does.
        /// </summary>
        public void SkipTutorial()
        {
            OnMainThread(() => AppViewModel.MainScene.Context.Wizard.SkipWizard());
        }

        /// <summary>
        /// Leaves the main scene as the tests find it: no tutorial running, no form or popup open,
        /// the sector shown and no edit waiting for the server.
        /// </summary>
        public void CloseAll()
        {
            OnMainThread(() =>
            {
                AppViewModel.MainScene.Context.Wizard.SkipWizard();
                while (AppViewModel.Forms.FormsCount > 0)
                    AppViewModel.Forms.CloseSync();
                AppViewModel.ErrorAlerts.CloseAllPopups();
                AppViewModel.Alerts.CloseAllPopups();
                AppViewModel.Popups.CloseAllPopups();
                AppViewModel.MainScene.OpenSector();
            });
            WaitForEdits();
        }

        /// <summary>
        /// Waits until no edit of the user waits for the server's answer: while one does, the
        /// program blocks the user's taps (an edit tapped then is refused).
        /// </summary>
        public void WaitForEdits()
        {
            WaitFor(() => AppModel.BackgroundGameCmdAllowed, "the user's edits answered");
        }

        /// <summary>
        /// The command's fault code; the program's error alert it brings is closed.
        /// </summary>
        public ErrorCode Refused(Func<Action<IGameCmd>, Action> send)
        {
            var refused = new TaskCompletionSource<ErrorCode>();
            OnMainThread(send(c => refused.TrySetResult(c.Response.FaultDto.ErrorCode)));
            Assert.True(refused.Task.Wait(TimeSpan.FromSeconds(10)));
            WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the error alert");
            OnMainThread(() => AppViewModel.ErrorAlerts.CloseAllPopups());
            return refused.Task.Result;
        }

        /// <summary>
        /// What the function reads from the program's user, read on the main thread.
        /// </summary>
        public T ReadUser<T>(Func<UserReadContext, T> read)
        {
            return OnMainThread(() => User(read));
        }

        /// <summary>
        /// The stand-in server's copy of the user.
        /// </summary>
        public UserGameData Served
        {
            get { return Server.Methods.UserGameData; }
        }

        /// <summary>
        /// The context of the form on top once it is the one asked for (forms open on the next
        /// frame).
        /// </summary>
        public TContext Form<TContext>(FormType type) where TContext : IContext, new()
        {
            TContext context = default(TContext);
            WaitFor(() => AppViewModel.Forms.CurrentForm != null && AppViewModel.Forms.CurrentForm.Type == type
                && (context = ((BaseView<TContext>)AppViewModel.Forms.CurrentForm).Context) != null, type.ToString());
            return context;
        }

        /// <summary>
        /// Runs the steps as a new game's user, then signs the account the tests found in again, as
        /// a restart with its saved credentials does (the other tests share its user).
        /// </summary>
        public void AsNewUser(Action steps)
        {
            var account = OnMainThread(() => Json2.DeserializeStr<AuthServerUserCredentials>(Json2.SerializeStr(AppModel.Settings.AuthServer.Credentials)));
            long userId = OnMainThread(() => AppModel.UserId);
            Restart(() => LoginParams.NewGame(AppModel.Auth.GetCurrentClusterId().Value));
            try
            {
                steps();
            }
            finally
            {
                CloseAll();
                Restart(() =>
                {
                    AppModel.Settings.AuthServer.Credentials = account;
                    return LoginParams.Default();
                });
                Assert.Equal(userId, OnMainThread(() => AppModel.UserId));
            }
        }

        /// <summary>
        /// Bottom menu → embassy → an alliance of those open to join → its request: a user with no
        /// alliance is taken in at once.
        /// </summary>
        public void JoinOpenAlliance(long allianceId)
        {
            RatingItemContext open = null;
            OnMainThread(() => Menu().OnShowAllianceClick());
            WaitFor(() => (open = Form<EmbassyContext>()?.Alliances.AlliancesSubTabs.EnterImmediatelyTab.Alliances
                .FirstOrDefault(r => r.AllianceNote.AllianceId == allianceId)) != null, "the alliances to join");
            OnMainThread(open.OnClick);
            WaitFor(() => Form<AllianceDescriptionContex>() != null, "the alliance");
            OnMainThread(() => Form<AllianceDescriptionContex>().OnSendRequest());
            WaitFor(() => User(u => u.Alliance.HasAlliance && u.Alliance.Id == allianceId), "the user in the alliance");
            CloseAll();
        }

        /// <summary>
        /// The user's alliance: when the user is in none, one is created (named so) from the
        /// embassy's tab, as the user would, and the alliance's data is loaded. Returns its id.
        /// </summary>
        public long EnsureAlliance(string name = "Social Test")
        {
            if (!ReadUser(u => u.Alliance.UserInAlliance))
            {
                EmbassyContext embassy = null;
                OnMainThread(() => Menu().OnShowAllianceClick());
                WaitFor(() => (embassy = Form<EmbassyContext>()) != null, "the embassy");
                OnMainThread(() =>
                {
                    embassy.TabIndex.Set((int)EmbassyContext.Tab.CreateAlliance);
                    embassy.CreateAlliance.AllianceName.Set(name);
                    embassy.CreateAlliance.AllianceAbb.Set("ST");
                    embassy.CreateAlliance.OnCreateAllianceClick();
                });
            }
            long id = 0;
            WaitFor(() => User(u => u.Alliance.HasAlliance && (id = u.Alliance.Id) > 0), "the user's alliance");
            CloseAll();
            return id;
        }

        /// <summary>
        /// The main scene's bottom menu, as its buttons call it.
        /// </summary>
        public static BottomMenuContext Menu()
        {
            return Opened<BottomMenuView>().Context;
        }

        /// <summary>
        /// On the main thread only: the main scene's sector, the game's.
        /// </summary>
        public static StormfallSectorContext Sector
        {
            get { return (StormfallSectorContext)AppViewModel.MainScene.Context.Sector; }
        }

        public void Restart(Func<LoginParams> login)
        {
            var scene = OnMainThread(() => AppViewModel.MainScene.Context);
            OnMainThread(() => AppViewModel.RestartAndContinue(login()));
            WaitFor(() => AppViewModel.MainScene.TryGetContext() != scene, "the restart");
            WaitForMainScene();
            CloseAll();
        }

        /// <summary>
        /// Taps the user's building of the type, as the sector does.
        /// </summary>
        public void OpenBuilding(int typeId)
        {
            OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                {
                    var building = user.Sector.GetActiveBuildings().First(b => b.TypeId == typeId);
                    AppViewModel.Forms.OpenBuilding(new UserRef<SceneObject>(user, building));
                }
            });
        }

        /// <summary>
        /// On the main thread only: what the function reads from the program's user.
        /// </summary>
        public static T User<T>(Func<UserReadContext, T> read)
        {
            using (var user = AppModel.ReadUser())
                return read(user);
        }

        /// <summary>
        /// The program's log (the engine's stand-in writes it to the console) while the steps run,
        /// which they can read as it grows; it is passed on to the console after.
        /// </summary>
        public static string Logged(Action<Func<string>> steps)
        {
            var console = Console.Out;
            var log = new StringWriter();
            var writer = TextWriter.Synchronized(log);
            Func<string> text = () => { lock (writer) return log.ToString(); };
            Console.SetOut(writer);
            try
            {
                steps(text);
            }
            finally
            {
                Console.SetOut(console);
                console.Write(text());
            }
            return text();
        }

        /// <summary>
        /// On the main thread only: the context of the form on top when it is of that kind, or null.
        /// </summary>
        public static TContext Form<TContext>() where TContext : class, IContext, new()
        {
            var form = AppViewModel.Forms.CurrentForm as BaseView<TContext>;
            return form == null ? null : form.Context;
        }

        /// <summary>
        /// On the main thread only: the view of that type shown last (a form's or popup's only while
        /// it is opened), or null.
        /// </summary>
        public static TView Opened<TView>() where TView : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectsOfType<TView>().LastOrDefault(view =>
                (!(view is IFormState) || ((IFormState)view).IsOpened)
                && (!(view is Assets.ViewModel.Base.Common.Navigation.IPopupState) || ((Assets.ViewModel.Base.Common.Navigation.IPopupState)view).IsOpened));
        }

        public void Dispose()
        {
            UnityEngine.Application.Quit();
            _player.Join(TimeSpan.FromSeconds(10));
            Server.Dispose();
        }

        /// <summary>
        /// The blue-light popup that the start's auto-open showed after the offer.
        /// </summary>
        public BlueLightPopupContext StartBlueLight { get; private set; }

        /// <summary>
        /// The user closes the start's offer, as its close button does; the start's auto-open then
        /// shows the blue-light popup, which is modal (the popups opened meanwhile wait behind it)
        /// and is closed as its cancel button does.
        /// </summary>
        private void CloseTheStartsPopups()
        {
            OnMainThread(() => Opened<OfferPopup>().Context.ClosePopup());
            Func<BlueLightPopupContext> blueLight = () => UnityEngine.Object.FindObjectsOfType<BaseView>()
                .Where(v => (v as Assets.ViewModel.Base.Common.Navigation.IPopupState)?.IsOpened == true).Select(v => v.Context).OfType<BlueLightPopupContext>().FirstOrDefault();
            WaitFor(() => (StartBlueLight = blueLight()) != null, "the start's blue light");
            OnMainThread(StartBlueLight.OnClose);
            WaitFor(() => blueLight() == null, "the blue light closed");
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

            var served = _start.Served;
            Assert.Equal(SceneId.Main, AppViewModel.CurrentScene);
            Assert.Equal(served.Sector.Name, sectorName);
            Assert.Contains("Command Center", buildings);
            Assert.Contains("Warehouse", buildings);
        }
    }
}
#endif
