/*
 * Runs the whole login sequence. Execute claims a static slot so a second LoginCmd cannot start
 * while one is running, then authenticates with the auth server. On success it stores the server
 * settings, the social data and the bundle manifest, then signs in to the game server. Sign-in may
 * be redirected to another address; it loads static data, fills the user model, starts AppModel
 * and fires a PostSignInCmd. Failures go to OnAuthenticateFailed or OnSignInFailed, which enqueue
 * an error event whose dialog result either retries or releases the slot and restarts the app.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Assets.Dependencies.Helpers;
using Assets.Dependencies.Managers;
using Assets.Model.Base.Common;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login {
    public class LoginCmd : WrapperCmd {
        /// <summary>
        /// Holds the LoginCmd that is currently running, and null when none is. Execute sets it
        /// atomically. The partial-auth path, a finished sign-in, and the LogOut and Support dialog
        /// choices set it back to null so a later LoginCmd can claim it.
        /// </summary>
        private static object _startedLoginCmd;
        /// <summary>
        /// The hashes it already knows are sent with SignIn. When the response carries no static
        /// data, the data is loaded from here by hash; fresh data is saved here.
        /// </summary>
        private readonly StaticDataCache _staticDataCache;
        /// <summary>
        /// Passed unchanged to AuthenticateCmd on every authenticate attempt, including retries.
        /// </summary>
        private readonly bool _forceLogin;

        public LoginCmd(bool forceLogin = false)
            : base("LoginCmd") {
            _staticDataCache = new StaticDataCache();
            _forceLogin = forceLogin;
        }

        #region private fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        public override void Execute() {
            // Stores this only if the slot is null. A second Execute while another login holds the
            // slot returns at once, and its Notifier callbacks are never raised.
            if (Interlocked.CompareExchange(ref _startedLoginCmd, this, null) != null) {
                return;
            }

            Notifier.OnStarting();
            Authenticate();
        }

        /// <summary>
        /// Also re-entered from the error dialog on Continue, Retry or Relogin, with the slot still
        /// held by this command.
        /// </summary>
        private void Authenticate() {
            var authCmd = new AuthenticateCmd(
                    AppModel.Social.Facebook.CreateCredentials(),
                    _forceLogin,
                    null);

            authCmd.IfOk(cmd => {
                try {
                    // A partial response keeps only the hinted email as auth credentials and
                    // forces interactive auth. It releases the slot and reports error and finish
                    // before the restart, so nothing below runs.
                    if (authCmd.Response.Dto.IsPartialResponse) {
                        var partial = authCmd.Response.Dto.PartialAuthenticationHint;
                        AppModel.Settings.AuthServer.Credentials = new AuthServerUserCredentials {Email = partial.Email};
                        AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                        _startedLoginCmd = null;
                        Notifier.OnError();
                        Notifier.OnFinished();
                        AppViewModel.Restart();
                        return;
                    }

                    // The credentials and cluster logged next are read after this update from the
                    // auth response.
                    AppModel.Settings.GameServer.Update(authCmd.Response.Dto);
                    var gss = AppModel.Settings.GameServer;
                    Log.DebugFormat("Authenticate ok: [socialId={0}] [clusterId={1}]",
                        gss.Credentials.UserSocialId,
                        gss.Cluster.Id);

                    // Falls back to an empty object when the response has no social data. The id
                    // and locale are then always taken from the game-server credentials, not from
                    // the response.
                    var socialData = authCmd.Response.Dto.SocialData ?? new UserSocialData();
                    socialData.SocialId = gss.Credentials.UserSocialId;
                    socialData.Locale = gss.Credentials.Locale;
                    socialData.FbPermissions = AppModel.Social.Facebook.GetPermissinsList();

                    AppModel.Settings.SocialUser = new CommonSocialData {Data = socialData};
                    // Deferred until the social SDK is initialised. If a session is logged in
                    // under a user id other than the FacebookId just stored in SocialUser, that
                    // session is logged out.
                    AppModel.Social.Facebook.PerformAfterInit(
                        () => {
                            if (!AppModel.Social.Facebook.IsLoggedIn) return;
                            if (!AppModel.Social.Facebook.UserId.Equals(AppModel.Settings.SocialUser.Data.FacebookId))
                                AppViewModel.Facebook.Logout();
                        });
                    AppModel.Advertising.SetUserId(gss.Credentials.UserSocialId);
                    // A missing manifest DTO or bad JSON throws here and is routed through the
                    // catch to OnAuthenticateFailed.
                    AppModel.Settings.Bundles = new BundleSettings {Manifest = authCmd.Response.Dto.BundleManifestDto.ManifestSerialized.FromJsonStr<Manifest>()};
                    // The token is sent only if the auth request did not already carry it and a
                    // push token exists. That command runs on its own and its outcome does not
                    // affect login.
                    if (!authCmd.Request.Dto.IsTokenSetted && !string.IsNullOrEmpty(AppModel.Settings.Device.PushNotificationsToken)) {
                        new SetDeviceTokenAuthCmd(AppModel.Settings.Device.PushNotificationsToken).Execute();
                    }

                    StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.Authenticated);
                    LoginConnectionStatus.OnOk();
                    // Sign-in starts only after every step above has succeeded; an exception in
                    // any of them goes to the catch instead.
                    SignIn();
                }
                catch (System.Exception exc) {
                    Log.Error("Error on Authenticate result processing: " + exc, exc);
                    OnAuthenticateFailed(cmd, exc);
                }
            }).IfError(cmd => {
                OnAuthenticateFailed(cmd, null);
            }).Execute();
        }

        /// <summary>
        /// Uses a FaultDto built from the exception when processing threw, else the fault from the
        /// command response. The dialog's result decides what follows: Continue, Retry or Relogin
        /// run Authenticate again, while LogOut and Support end the login with an error, force
        /// interactive auth and restart.
        /// </summary>
        private void OnAuthenticateFailed(IAuthCmd cmd, System.Exception ex) {
            try {
                LoginConnectionStatus.OnError();

                FaultDto = ex != null ? new FaultDto(ex) : cmd.Response.FaultDto;

                StaticEvent.DispatchEnqueue(new GlobalEventAuthCmdError {
                    Command = cmd,
                    Message = AppModel.Errors.GetMessage(FaultDto, ErrorSource.Auth),
                    Buttons = AppModel.Errors.GetButtons(FaultDto, ErrorSource.Auth, false),
                    NativePopup = AppModel.Errors.NeedNativePopup(FaultDto, ErrorSource.Auth),
                    ResultProcessingAction = r => {
                        switch (r) {
                            case ErrorDialogResult.Continue:
                            case ErrorDialogResult.Retry:
                            case ErrorDialogResult.Relogin:
                                Authenticate();
                                break;
                            case ErrorDialogResult.LogOut:
                                _startedLoginCmd = null;
                                Notifier.OnError();
                                Notifier.OnFinished();
                                // Only for fault code -202 with stored credentials is the saved
                                // password emptied before the restart.
                                if (FaultDto.Code == -202 && AppModel.Settings.AuthServer.Credentials != null) {
                                    AppModel.Settings.AuthServer.Credentials.Password = string.Empty;
                                }

                                AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                                AppViewModel.Restart();
                                break;
                            case ErrorDialogResult.Support:
                                _startedLoginCmd = null;
                                Notifier.OnError();
                                Notifier.OnFinished();
                                AppViewModel.Support.ShowConversation();
                                AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                                AppViewModel.Restart();
                                break;
                        }
                    },
                    TimeoutMs = LoginConnectionStatus.GetTimeout()
                });
            }
            catch (System.Exception exc) {
                // Reached when building the error event itself throws. A native box then shows
                // this error and the original one if there was one; the slot and Notifier are left
                // untouched on this path.
                Log.Error("Critical error on Authenticate error handling: " + exc, exc);
                AppViewModel.Dialogs.OpenNativeMessageBox("Login", "Critical error on Authenticate:\r\n" + exc.Message + (ex == null ? string.Empty : "\r\n" + ex.Message));
            }
        }

        /// <summary>
        /// Builds a fresh command from the current settings each time. It is used after
        /// authentication and again on sign-in retry.
        /// </summary>
        private void SignIn() {
            SignIn(new SignInCmd(AppModel.Settings.SocialUser.Data, AppModel.Settings.SocialUser.FriendIds, _staticDataCache.GetKnownHashes(), AppModel.Settings.AppBundleName));
        }

        private void SignIn(SignInCmd signInCmd) {
            // IfStarting, IfOk and IfError register callbacks on the command; the final Execute
            // starts it.
            signInCmd.IfStarting(cmd => {
                StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.SingIn);
            }).IfOk(cmd => {
                try {
                    var res = signInCmd.Response.Dto.SignInResult;
                    var sd = signInCmd.Response.Dto.StaticData;

                    // On redirection a new command copies this request to the given address and
                    // runs with the same handlers. This pass returns before any model state is
                    // changed.
                    if (res.RedirectionSegmentAddress != null) {
                        SignIn(new SignInCmd(signInCmd, res.RedirectionSegmentAddress));
                        return;
                    }

                    // Settings and server time are applied before the model steps below, which run
                    // after them.
                    AppModel.Settings.Update(res);
                    AppModel.ServerTime.UtcNow = res.ServerTime;

                    StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.ModelStarting);

                    if (!AppModel.Settings.Features.HelpshiftDisabled) {
                        AppViewModel.Support.Init();
                    }

                    // The server may omit static data whose hash was among the known hashes. The
                    // data is then loaded from the cache; otherwise the received data is used and
                    // cached under res.StaticDataHash.
                    if (sd == null) {
                        StaticData.Current = _staticDataCache.Load(res.StaticDataHash);
                    }
                    else {
                        StaticData.Current = sd;
                        _staticDataCache.Save(res.StaticDataHash, sd);
                    }

                    AppModel.InitUser(res.User, res.UserFriendIds);
                    AppModel.Chat.Init(
                        res.ChatUsersPerRadioRoom,
                        res.ChatUsersPerRegionalRoom,
                        res.ChatMaxMessagesPerRoom);
                    
                    // A note for the signed-in user is appended to the server's note list before
                    // the user notes are updated.
                    var userNote = new UserNote(res.User, res.SegmentId);
                    res.UserNotes.Add(userNote);
                    AppModel.UserNotes.Update(res.UserNotes);
                    AppModel.LocationNotes.Update(res.LocationNotes);
                    AppModel.AllianceNotes.Update(res.AllianceNotes);
                    using (var context = AppModel.EditUser()) {
                        // Refreshes the alliance only when the user has an alliance id and its
                        // rank is either unknown or not Invited.
                        if (context.Alliance.UserAllianceId.HasValue && (!context.Alliance.UserRankId.HasValue || context.Alliance.UserRankId.Value != AllianceMemberRankId.Invited))
                            context.Alliance.RefreshAlliance();
                        context.Shop.SerRessurectionPrices(res.ResurrectionPrices);
                        context.Messages.UpdateGlobalMessages(res.LastGlobalMessages);

                        context.Quests.Update(res.Quests);
                        context.Quests.CacheStates();
                        // A missing VipLevelUp value counts as false.
                        context.Vip.LevelUpOnSignIn = res.VipLevelUp ?? false;
                        
                        context.GameSettings.SaveOptionToLocal();
                    }
                    // The attempt count is reset before each LoadStore from a sign-in.
                    AppModel.Payments.ResetLoadStoreAttemptsCount();
                    AppModel.Payments.LoadStore(res.UnityProducts);
                    // Runs after user, chat, notes, the edit context and the store are all set up.
                    AppModel.Start();

                    StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.ModelStarted);
                    LoginConnectionStatus.OnOk();
                    AppModel.Social.Facebook.UpdateAccount();

                    // Runs after the model starts. On success it reports ratings only when the
                    // all-time rating record and all four of its ratings are present: keys 0 to 3
                    // carry their points and key 4 the user's experience.
                    new PostSignInCmd().IfOk(postSignInCmd => {
                            var rt = AppModel.Ratings[AppModel.UserId, RatingPeriod.AllTime];
                            
                            if (rt != null && rt.AttackerRating != null && rt.DefenderRating != null && rt.RobberRating != null && rt.RaidsRating != null ) {
                                var dict = new Dictionary<int, long>
                                {
                                    { 0, rt.AttackerRating.Points },
                                    { 1, rt.DefenderRating.Points },
                                    { 2, rt.RobberRating.Points },
                                    { 3, rt.RaidsRating.Points }
                                };

                                using (var context = AppModel.ReadUser()) {
                                    dict.Add(4, context.Experience.Experience);
                                }

                                AppModel.Social.ReportRaitings(dict);
                            }
                    }).Execute();
                        
                    // Released and reported as OK right after PostSignInCmd.Execute is called, so
                    // the post-sign-in result is not part of the login outcome.
                    _startedLoginCmd = null;
                    Notifier.OnOk();
                    Notifier.OnFinished();
                    // UrlParams is set by SignInCmd only when an advertising id was found, so
                    // tracking here runs only for requests without one.
                    if (signInCmd.Request.Dto.UrlParams == null)
                    {
                        DeviceManager.TrackUserSingIn(signInCmd.Request.Dto);
                    }
                }
                catch (System.Exception exc) {
                    Log.Error("Error on SignIn result processing: " + exc, exc);
                    OnSignInFailed(cmd, exc);
                }
            }).IfError(cmd => {
                OnSignInFailed(cmd, null);
            }).Execute();
        }

        /// <summary>
        /// Mirrors OnAuthenticateFailed with ErrorSource.SignIn. On retry it stops AppModel, which
        /// an exception after AppModel.Start may have left running, and signs in again with a new
        /// command rather than authenticating again. LogOut here never clears the saved password.
        /// </summary>
        private void OnSignInFailed(IGameCmd cmd, System.Exception ex) {
            try {
                LoginConnectionStatus.OnError();

                FaultDto = ex != null ? new FaultDto(ex) : cmd.Response.FaultDto;

                StaticEvent.DispatchEnqueue(new GlobalEventGameCmdError {
                    Command = cmd,
                    Message = AppModel.Errors.GetMessage(FaultDto, ErrorSource.SignIn),
                    Buttons = AppModel.Errors.GetButtons(FaultDto, ErrorSource.SignIn, false),
                    NativePopup = AppModel.Errors.NeedNativePopup(FaultDto, ErrorSource.SignIn),
                    ResultProcessingAction = r => {
                        switch (r) {
                            case ErrorDialogResult.Continue:
                            case ErrorDialogResult.Retry:
                            case ErrorDialogResult.Relogin:
                                AppModel.Stop();
                                SignIn();
                                break;
                            case ErrorDialogResult.LogOut:
                                _startedLoginCmd = null;
                                Notifier.OnError();
                                Notifier.OnFinished();
                                AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                                AppViewModel.Restart();
                                break;
                            case ErrorDialogResult.Support:
                                _startedLoginCmd = null;
                                Notifier.OnError();
                                Notifier.OnFinished();
                                AppViewModel.Support.ShowConversation();
                                AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                                AppViewModel.Restart();
                                break;
                        }
                    },
                    TimeoutMs = LoginConnectionStatus.GetTimeout()
                });
            }
            catch (System.Exception exc) {
                Log.Error("Critical error on SignIn error handling: " + exc, exc);
                AppViewModel.Dialogs.OpenNativeMessageBox("Login", "Critical error on SignIn:\r\n" + exc.Message + (ex == null ? string.Empty : "\r\n" + ex.Message));
            }
        }
    }
}
