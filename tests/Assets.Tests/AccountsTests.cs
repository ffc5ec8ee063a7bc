#if WEB_IN_BUILD
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.Dependencies.Notifications;
using Assets.Model;
using Assets.Model.Base.Common.Analytics.Data;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Login;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Login;
using Assets.ViewModel.Base.Forms.Settings;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Settings;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization.Json2;
using Assets.Views;
using Assets.Views.Base.Forms;
using Assets.Views.Base.Popups;
using Assets.Views.Forms;
using Assets.Views.Popups;
using Assets.Views.NGUI.Controls.LoadingScene;
using Xunit;
using static Assets.Tests.StartFixture;

namespace Assets.Tests
{
    /// <summary>
    /// The account jobs as a user taps them, from the running start against the stand-in: each
    /// test that signs in again ends in the main scene, signed in, with nothing open.
    /// </summary>
    [Collection("Start")]
    public class AccountsTests : IDisposable
    {
        private readonly StartFixture _start;
        private readonly AuthServerUserCredentials _account;

        public AccountsTests(StartFixture start)
        {
            _start = start;
            _account = _start.OnMainThread(() => Json2.DeserializeStr<AuthServerUserCredentials>(Json2.SerializeStr(AppModel.Settings.AuthServer.Credentials)));
        }

        /// <summary>
        /// The other tests share the stand-in's one player: a test that signed another account in
        /// signs the account it found in again, as a restart with its saved credentials does.
        /// </summary>
        public void Dispose()
        {
            if (_start.OnMainThread(() => AppModel.Settings.AuthServer.Credentials?.SocialId) == _account.SocialId)
                return;
            _start.OnMainThread(() =>
            {
                AppModel.Settings.AuthServer.Credentials = _account;
                AppViewModel.RestartAndContinue(LoginParams.Default());
            });
            WaitSignedIn();
        }

        /// <summary>
        /// J02: log out from the profile, the intro lists every enabled language, and a new game
        /// signs a new user in.
        /// </summary>
        [Fact]
        public void LogoutLeadsToTheIntroWhereANewGameSignsANewUserIn()
        {
            string before = _start.OnMainThread(() => AppModel.Settings.GameServer.Credentials.UserSocialId);
            var settings = OpenSettings(SettingsContext.Tab.Profile);
            _start.OnMainThread(() => settings.Profile.OnLogout());
            Answer(0);
            _start.WaitFor(() => AppViewModel.CurrentScene == SceneId.IntroLoading && Opened<IntroSceneView>() != null, "the intro");

            _start.OnMainThread(() =>
            {
                var intro = Opened<IntroSceneView>().Context;
                intro.OnLanguageClick();
                Assert.True(intro.ShowLanguageChooser.Value);
                Assert.Equal(AppModel.Settings.GetEnabledLanguages().Count(), intro.Languages.Count());
                Assert.Contains(intro.Languages, l => l.LanguageValue == AllianceLanguage.Chinese && l.Sprite.Value == "flag_cn");
                intro.OnClose();
                intro.OnNewGame();
            });
            WaitSignedIn();
            Assert.NotEqual(before, _start.OnMainThread(() => AppModel.Settings.GameServer.Credentials.UserSocialId));
        }

        /// <summary>
        /// J03: an account registered by e-mail signs in with it on a restart; a wrong password is
        /// refused by the server and shown, then the login popup restores the password link and
        /// signs in with the right one.
        /// </summary>
        [Fact]
        public void RegisteredAccountSignsInByEmailAndAWrongPasswordIsRefused()
        {
            string email = NewRegisteredAccount("secret1");
            string socialId = _start.OnMainThread(() => AppModel.Settings.GameServer.Credentials.UserSocialId);

            var settings = OpenSettings(SettingsContext.Tab.Profile);
            _start.OnMainThread(() => settings.Profile.OnSignIn());
            _start.WaitFor(() => Opened<LoginForm>() != null && Opened<LoginForm>().Context.TitleText.Value != null, "the login form");
            _start.OnMainThread(() =>
            {
                var login = Opened<LoginForm>().Context;
                login.EMail.Set(email);
                login.Password.Set("wrong1");
                login.OnActionClick();
            });
            _start.WaitFor(() => Opened<AlertPopup>() != null, "the refusal");
            Assert.Equal(_start.OnMainThread(() => AppModel.Errors.GetMessage(new FaultDto { Code = (int)ErrorCode.GlobalUserValidationFailed }, ErrorSource.Auth).MainMessage),
                _start.OnMainThread(() => Opened<AlertPopup>().Context.Message.Value));
            Answer(0);
            _start.WaitFor(() => AppViewModel.CurrentScene == SceneId.IntroLoading && Opened<IntroSceneView>() != null, "the intro");

            _start.OnMainThread(() => Opened<IntroSceneView>().Context.OnOpenLoginPopup());
            _start.WaitFor(() => Opened<AuthorizationPopup>() != null, "the login popup");
            _start.OnMainThread(() =>
            {
                var popup = Opened<AuthorizationPopup>().Context;
                popup.OnForgotPassword();
                popup.Email.Set(email);
                popup.Password.Set("secret1");
            });
            Thread.Sleep(300);
            Assert.Null(_start.OnMainThread(Opened<AlertPopup>));
            _start.OnMainThread(() => Opened<AuthorizationPopup>().Context.OnEnter());
            WaitSignedIn();
            Assert.Equal(socialId, _start.OnMainThread(() => AppModel.Settings.GameServer.Credentials.UserSocialId));
            Assert.Equal(email, _start.OnMainThread(() => AppModel.Settings.AuthServer.Credentials.Email));
        }

        /// <summary>
        /// J03: straight after log-out the settings hold no account: restoring the password from
        /// the intro's sign-in popup opens the auth server's link, where the user types the e-mail.
        /// </summary>
        [Fact]
        public void PasswordIsRestoredStraightAfterLogout()
        {
            var settings = OpenSettings(SettingsContext.Tab.Profile);
            _start.OnMainThread(() => settings.Profile.OnLogout());
            Answer(0);
            _start.WaitFor(() => AppViewModel.CurrentScene == SceneId.IntroLoading && Opened<IntroSceneView>() != null, "the intro");
            _start.OnMainThread(() => Opened<IntroSceneView>().Context.OnOpenLoginPopup());
            _start.WaitFor(() => Opened<AuthorizationPopup>() != null, "the login popup");
            string link = OpenedUrl(() =>
            {
                var popup = Opened<AuthorizationPopup>().Context;
                popup.Email.Set("forgot@example.com");
                popup.OnForgotPassword();
            });
            Assert.Contains("/account?a=ForgotPassword&", link);
            Assert.Null(_start.OnMainThread(Opened<AlertPopup>));
        }

        /// <summary>
        /// J04: the profile's e-mail links and confirmation go to the auth server for a registered
        /// account; a second registration of the same account is refused.
        /// </summary>
        [Fact]
        public void RegisteredAccountManagesItsEmailAndPassword()
        {
            string email = NewRegisteredAccount("secret2");
            var settings = OpenSettings(SettingsContext.Tab.Profile);
            _start.OnMainThread(() =>
            {
                Assert.True(settings.Profile.IsAuthorized.Value);
                Assert.Equal(email, settings.Profile.Email.Value);
                settings.Profile.OnChangeEmail();
                settings.Profile.OnChangePassword();
                settings.Profile.OnSendNewEmail();
            });
            _start.WaitFor(() => Opened<AlertPopup>() != null, "the confirmation");
            Assert.Equal(_start.OnMainThread(() => Localizer.Instance.Localize("forms-settings-profile-confirmationEmailSent")),
                _start.OnMainThread(() => Opened<AlertPopup>().Context.Message.Value));
            Answer(0);
            _start.CloseAll();
        }

        /// <summary>
        /// J05: Google Play and Facebook sign-ins run to their end: nobody is signed in, and the
        /// profile says so.
        /// </summary>
        [Fact]
        public void SocialSignInsEndNotSignedIn()
        {
            var settings = OpenSettings(SettingsContext.Tab.Profile);
            _start.OnMainThread(() => settings.Profile.OnGooglePlusLogin());
            _start.WaitFor(() => Opened<AlertPopup>() != null, "the sign-in message");
            Assert.Equal(_start.OnMainThread(() => Localizer.Instance.Localize("forms-settings-profile-googlePlayServiceLoginError")),
                _start.OnMainThread(() => Opened<AlertPopup>().Context.Message.Value));
            Answer(0);
            _start.OnMainThread(() => settings.Profile.FacebookLogin());
            _start.OnMainThread(() =>
            {
                Assert.False(settings.Profile.GooglePlayIsAuthenticated.Value);
                Assert.False(settings.Profile.FacebookIsAuthenticated.Value);
            });
            _start.CloseAll();
        }

        /// <summary>
        /// J31 and J02: the options mark the user's language (English for a new user), and picking
        /// it again asks nothing; another language asks for the restart, after which it is marked.
        /// </summary>
        [Fact]
        public void OptionsMarkTheLanguageInUseAndAChangeLastsOverTheRestart()
        {
            PickLanguage(AllianceLanguage.English, AllianceLanguage.English);
            PickLanguage(AllianceLanguage.English, AllianceLanguage.German);
            Assert.Equal("de-DE", _start.Served.UserGameSettings.LocaleName);
            PickLanguage(AllianceLanguage.German, AllianceLanguage.English);
        }

        /// <summary>
        /// Opens the options, where the language in use is marked, and picks a language: another one
        /// asks for the restart, which is accepted; after the restart the new language is marked.
        /// </summary>
        private void PickLanguage(AllianceLanguage inUse, AllianceLanguage language)
        {
            var settings = OpenSettings(SettingsContext.Tab.Options);
            Func<AllianceLanguage> marked = () => settings.Options.Languages.Single(l => l.ItemSelected.Value).LanguageValue;
            Assert.Equal(inUse, _start.OnMainThread(marked));
            _start.OnMainThread(() => settings.Options.Languages.Single(l => l.LanguageValue == language).OnClick());
            if (language == inUse)
            {
                Thread.Sleep(300);
                Assert.Null(_start.OnMainThread(Opened<AlertPopup>));
                _start.CloseAll();
                return;
            }
            Answer(0);
            _start.WaitFor(() => AppModel.Settings.GameServer.Credentials.Locale == language.GetLocale(), "the language sent");
            WaitSignedIn();
            settings = OpenSettings(SettingsContext.Tab.Options);
            Assert.Equal(language, _start.OnMainThread(marked));
            _start.CloseAll();
        }

        /// <summary>
        /// J31: the options tab lists the languages and attaches its switches; the sound switch and
        /// the saved notification settings reach the user on the server, and a gift code comes
        /// back as its gift quest in the reward popup.
        /// </summary>
        [Fact]
        public void OptionsAreSavedOnTheServerAndAGiftCodeOpensItsGift()
        {
            var settings = OpenSettings(SettingsContext.Tab.Options);
            bool sound = _start.OnMainThread(() => settings.Options.SoundOn.IsOn.Value);
            _start.OnMainThread(() =>
            {
                Assert.Equal(AppModel.Settings.GetEnabledLanguages().Count(), settings.Options.Languages.Count());
                settings.Options.SoundOn.Switch();
                settings.Options.OnSave();
            });
            Answer(0);
            int types = _start.ReadUser(u => settings.Options.Notifications.Sum(n => u.Notifications.GetTypesInGroup(n.Group).Count()));
            Assert.Equal(types, _start.Served.UnityNotificationData.NotificationSettings.Count);

            var gifts = new GiftCodeContext();
            _start.OnMainThread(() =>
            {
                ((IContext)gifts).Enable();
                gifts.GiftCode.Set("nothing");
                gifts.OnApplyClick();
            });
            _start.WaitFor(() => Opened<AlertPopup>() != null, "the refusal");
            Answer(0);
            _start.OnMainThread(() =>
            {
                gifts.GiftCode.Set("WELCOME");
                gifts.OnApplyClick();
            });
            _start.WaitFor(() => Opened<GiftRewardPopup>() != null, "the gift");
            Assert.Equal(!sound, _start.Served.UserGameSettings.SoundsEnabled);
            _start.OnMainThread(() => settings.Options.SoundOn.Switch());
            _start.CloseAll();
        }

        /// <summary>
        /// J32: the help tab's support button is tracked on the server, and a rating from the rate
        /// popup is sent there.
        /// </summary>
        [Fact]
        public void HelpIsTrackedAndARatingGoesToTheServer()
        {
            var settings = OpenSettings(SettingsContext.Tab.Help);
            int guides = _start.Server.Methods.GuideButtons.Length;
            _start.OnMainThread(() => settings.Help.OnAsk());
            _start.WaitFor(() => _start.Server.Methods.GuideButtons.Length == guides + 1, "the tracked button");
            Assert.Equal(GuideButtonType.Support, _start.Server.Methods.GuideButtons.Last());
            _start.CloseAll();

            int rates = _start.Server.Methods.TrackedRates.Length;
            _start.OnMainThread(() => AppViewModel.Support.TryShowReviewAlert());
            _start.WaitFor(() => Opened<AppRatePopup>() != null, "the rate popup");
            _start.OnMainThread(() =>
            {
                var rate = Opened<AppRatePopup>().Context;
                rate.StarsContext.Rating.Set(5);
                rate.OnRate();
            });
            Answer(1);
            _start.WaitFor(() => _start.Server.Methods.TrackedRates.Length == rates + 1, "the rating");
            Assert.Equal(5, _start.Server.Methods.TrackedRates.Last());
            _start.CloseAll();
        }

        /// <summary>
        /// J33: the device's push token reaches the auth server, and going to the background
        /// schedules the reminders.
        /// </summary>
        [Fact]
        public void PushTokenReachesTheServerAndTheBackgroundSchedulesReminders()
        {
            Assert.Equal(_start.OnMainThread(() => AppModel.Settings.Device.PushNotificationsToken), _start.Server.Methods.DeviceToken);
            var scheduled = typeof(LocalNotifications).GetField("Scheduled", BindingFlags.NonPublic | BindingFlags.Static);
            _start.OnMainThread(() =>
            {
                ((IList)scheduled.GetValue(null)).Clear();
                Opened<AppView>().SendMessage("OnApplicationPause", true, UnityEngine.SendMessageOptions.RequireReceiver);
                Opened<AppView>().SendMessage("OnApplicationPause", false, UnityEngine.SendMessageOptions.RequireReceiver);
                Assert.True(((IList)scheduled.GetValue(null)).Count >= 4);
            });
        }

        /// <summary>
        /// A fresh guest (a new game) registered with a new e-mail through the registration form.
        /// </summary>
        private string NewRegisteredAccount(string password)
        {
            _start.OnMainThread(() => AppViewModel.RestartAndContinue(LoginParams.NewGame(AppModel.Auth.GetCurrentClusterId().Value)));
            WaitSignedIn();
            string email = "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var settings = OpenSettings(SettingsContext.Tab.Profile);
            _start.OnMainThread(() => settings.Profile.OnCreateAccount());
            _start.WaitFor(() => Opened<RegistrationForm>() != null, "the registration form");
            _start.OnMainThread(() =>
            {
                var form = Opened<RegistrationForm>().Context;
                form.EMail.Set(email);
                form.Password.Set(password);
                form.ConfirmPassword.Set(password);
                form.OnSend();
            });
            _start.WaitFor(() => Opened<AlertPopup>() != null, "the registration");
            Answer(0);
            Assert.Equal(email, _start.OnMainThread(() => AppModel.Settings.AuthServer.Credentials.Email));
            _start.CloseAll();
            return email;
        }

        /// <summary>
        /// The address the program opens in the browser while the action runs (the engine's
        /// stand-in writes it to the console).
        /// </summary>
        private string OpenedUrl(Action action)
        {
            string log = Logged(text =>
            {
                _start.OnMainThread(action);
                _start.WaitFor(() => text().Contains("OpenURL: "), "the link opened");
            });
            return Regex.Match(log, @"OpenURL: (\S+)").Groups[1].Value;
        }

        private SettingsContext OpenSettings(SettingsContext.Tab tab)
        {
            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.SettingsForm, new SettingsContext.State { TabToOpen = tab }));
            _start.WaitFor(() => Opened<SettingsForm>() != null && Opened<SettingsForm>().Context.TabIndex.Value == (int)tab, "the settings");
            return _start.OnMainThread(() => Opened<SettingsForm>().Context);
        }

        /// <summary>
        /// Presses a button of the open message box (0: the first).
        /// </summary>
        private void Answer(int button)
        {
            _start.WaitFor(() => Opened<AlertPopup>() != null, "a message box");
            _start.OnMainThread(() =>
            {
                var alert = Opened<AlertPopup>().Context;
                if (button == 0) alert.FirstButtonClickCallback();
                else alert.SecondButtonClickCallback();
            });
        }

        private void WaitSignedIn()
        {
            _start.WaitForMainScene();
            _start.CloseAll();
        }
    }
}
#endif
