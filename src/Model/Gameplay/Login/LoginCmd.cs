/*
 * Runs the whole login. First an AuthenticateCmd goes to the auth server, then a SignInCmd goes to
 * the game server and is sent again for each redirect address. The model is then filled and
 * started, and a PostSignInCmd is fired. The static _startedLoginCmd lets one login run at a time.
 * Notifier gets OnStarting first and then OnOk or OnError followed by OnFinished. Failures raise
 * error events, and the dialog result picks between retrying sign-in and restarting the app view
 * model with AuthenticateUtils.Option set to InteractionRequired.
 */
using System;
using Assets.Model.Common;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.Dependencies.Helpers;
using Assets.ViewModel.Popups;

namespace Assets.Model.Gameplay.Login
{
    public class LoginCmd: WrapperCmd
    {
        private static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public LoginCmd() : base("LoginCmd")
        {
            _staticDataCache = new StaticDataCache();
        }

        /// <summary>
        /// CompareExchange stores this command only when no login is running. A second Execute
        /// during a login logs an error and returns without calling Notifier, so that caller gets
        /// no start or finish notification.
        /// </summary>
        public override void Execute()
        {
            if(System.Threading.Interlocked.CompareExchange(ref _startedLoginCmd, this, null) != null) {
                Log.Error("LoginCmd already started");
                return;
            }
            Notifier.OnStarting(); 
            Authenticate();
        }


        /// <summary>
        /// Its known hashes go out with each SignInCmd built by SignIn(), and it supplies the
        /// static data when a sign-in response carries none.
        /// </summary>
        private readonly StaticDataCache _staticDataCache;
        /// <summary>
        /// Static, so it guards across every LoginCmd instance; null means no login is running. It
        /// is reset on success, on partial authentication, on an authentication failure and on the
        /// sign-in dialog results that give up.
        /// </summary>
        private static object _startedLoginCmd;

        /// <summary>
        /// A partial response ends the login and restarts for user interaction. A full response
        /// configures the game server and social settings and moves on to SignIn. A failed command
        /// and an exception while handling the response both go to OnAuthenticateFailed.
        /// </summary>
        private void Authenticate()
        {
            var authCmd = new AuthenticateCmd(AppModel.Social.Facebook.CreateCredentials());
            authCmd
                .IfOk(cmd =>
                          {
                              try
                              {
                                  // Only the hinted email is kept as the new credentials,
                                  // replacing whatever was stored. The login ends as an error
                                  // before the GameServer settings are touched.
                                  if(authCmd.Response.Dto.IsPartialResponse)
                                  {
                                      var hint = authCmd.Response.Dto.PartialAuthenticationHint;
                                      AppModel.Settings.AuthServer.Credentials = new AuthServerUserCredentials {Email = hint.Email};
                                      AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                                      _startedLoginCmd = null;
                                      Notifier.OnError();
                                      Notifier.OnFinished();
                                      ViewModel.AppViewModel.Restart();
                                      return;
                                  }

                                  AppModel.Settings.GameServer.Update(authCmd.Response.Dto);
                                  var gsSettings = AppModel.Settings.GameServer;
                                  Log.DebugFormat(
                                      "Authenticate ok: [socialId={0}] [clusterId={1}]",
                                      gsSettings.Credentials.UserSocialId, gsSettings.Cluster.Id);

                                  // The response's social data is reused when present, but
                                  // SocialId and Locale are always overwritten from the game
                                  // server credentials just stored.
                                  var data = authCmd.Response.Dto.SocialData ?? new UserSocialData();
                                  data.SocialId = gsSettings.Credentials.UserSocialId;
                                  data.Locale = gsSettings.Credentials.Locale;
                                  AppModel.Settings.SocialUser = new CommonSocialData
                                                                     {
                                                                         Data = data,
                                                                         FacebookUserId = authCmd.Response.Dto.FacebookUserId
                                                                     };
                                  // Runs once Facebook is initialised. When it is logged in as a
                                  // different user from the one the server bound to this account,
                                  // it is logged out.
                                  AppModel.Social.Facebook.PerformAfterInit(() =>
                                      {
                                          if (AppModel.Social.Facebook.IsLoggedIn)
                                          {
                                              if (!AppModel.Social.Facebook.UserId.Equals(AppModel.Settings.SocialUser.FacebookUserId)) {
                                                  AppModel.Social.Facebook.Logout();
                                              }
                                          }
                                      });
                                  // Error reports carry the social id until sign-in succeeds, when
                                  // this is cleared and UserData is filled instead.
                                  AppModel.Errors.SocialData = data.SocialId;
                                  AppModel.Errors.UserData = null;
                                  AppModel.Advertising.SetUserId(gsSettings.Credentials.UserSocialId);
                                  AppModel.Settings.Bundles = new BundleSettings { Manifest = authCmd.Response.Dto.BundleManifest };
                                  // The push token is sent on its own only when the authenticate
                                  // request did not carry it and the device has one; no callbacks
                                  // are attached to that command.
                                  if (!authCmd.Request.Dto.IsTokenSetted && !String.IsNullOrEmpty(AppModel.Settings.Device.PushNotificationsToken))
                                  {
                                      new SetDeviceTokenAuthCmd(AppModel.Settings.Device.PushNotificationsToken).Execute();
                                  }
                                      
                                  StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.Authenticated);
                                  // Clears the recent-error history, so earlier failures no longer
                                  // lengthen error-dialog timeouts.
                                  LoginConnectionStatus.OnOk();
                                  SignIn();
                              }
                              catch(Exception ex) 
                              {
                                  Log.Error("Error on Authenticate result processing: " + ex, ex);
                                  OnAuthenticateFailed(cmd, ex);
                              }
                              
                          })
                .IfError(cmd => OnAuthenticateFailed(cmd, null))
                .Execute();
        }

        /// <summary>
        /// The error is recorded first, so the GetTimeout call below already counts this failure.
        /// An exception from response handling takes precedence over the command's own fault.
        /// </summary>
        private void OnAuthenticateFailed(IAuthCmd cmd, Exception ex)
        {
            try
            {
                LoginConnectionStatus.OnError();
                FaultDto = ex != null ? new FaultDto(ex) : cmd.Response.FaultDto;
                StaticEvent.DispatchEnqueue(
                    new GlobalEventAuthCmdError
                    {
                        Command = cmd,
                        Message = AppModel.Errors.GetMessage(FaultDto, ErrorSource.Auth),
                        Buttons = AppModel.Errors.GetButtons(FaultDto, ErrorSource.Auth, false),
                        NativePopup = AppModel.Errors.NeedNativePopup(FaultDto, ErrorSource.Auth),
                        ResultProcessingAction = result =>
                                                     {
                                                         switch (result)
                                                         {
                                                             case DialogResult.Ok:
                                                             case DialogResult.Logoff:
                                                                 // For fault code -202 the stored password is also
                                                                 // blanked before the restart.
                                                                 if (FaultDto.Code == -202 &&
                                                                     AppModel.Settings.AuthServer.Credentials != null) {
                                                                     AppModel.Settings.AuthServer.Credentials.Password =
                                                                         String.Empty;
                                                                 }
                                                                 AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                                                                 break;
                                                             case DialogResult.Support:
                                                                 ViewModel.AppViewModel.Support.ShowConversation();
                                                                 AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                                                                 break;
                                                         }
                                                         // Every dialog result, including those not listed in
                                                         // the switch, ends in a restart.
                                                         ViewModel.AppViewModel.Restart();
                                                     },
                        TimeoutMs = LoginConnectionStatus.GetTimeout()
                    });

                // The guard is released and Notifier finished right after the event is queued,
                // without waiting for the user's choice.
                _startedLoginCmd = null;
                Notifier.OnError();
                Notifier.OnFinished();
            }
            catch (Exception ex1)
            {
                // If building or queuing the error event throws, a native message box shows the
                // handling error and, when there is one, the original exception's message.
                Log.Error("Critical error on Authenticate error handling: " + ex1, ex1);
                ViewModel.AppViewModel.Dialogs.OpenNativeMessageBox("Login", "Critical error on Authenticate:\r\n" + ex1.Message + (ex == null ? String.Empty : "\r\n" + ex.Message));
            }
        }

        /// <summary>
        /// Builds a fresh SignInCmd from AppModel.Settings.SocialUser, which Authenticate must
        /// already have set; the retries in OnSignInFailed depend on it as well.
        /// </summary>
        private void SignIn()
        {
            SignIn(new SignInCmd(AppModel.Settings.SocialUser.Data, AppModel.Settings.SocialUser.FriendIds, _staticDataCache.GetKnownHashes(), AppModel.Settings.AppBundleName));
        }

        /// <summary>
        /// A redirect address starts another SignInCmd built from this one and returns without
        /// touching the model, so the chain continues until a response has no address. A final
        /// result fills the model in this order: settings and server time, static data, user and
        /// chat, notes, user edits, store, then AppModel.Start.
        /// </summary>
        private void SignIn(SignInCmd signInCmd)
        {
            signInCmd
                .IfStarting(cmd => StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.SingIn))
                .IfOk(cmd =>
                {
                    try
                    {
                        var result = signInCmd.Response.Dto.SignInResult;
                        var staticData = signInCmd.Response.Dto.StaticData;
                        var redirectAddress = result.RedirectionSegmentAddress;
                        if (redirectAddress != null)
                        {
                            SignIn(new SignInCmd(signInCmd, redirectAddress));
                            return;
                        }

                        AppModel.Settings.Update(result);
                        AppModel.ServerTime.UtcNow = result.ServerTime;

                        AppModel.Errors.SocialData = null;
                        AppModel.Errors.UserData = AppModel.Settings.ToUserInfoString();

                        StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.ModelStarting);

                        // With no static data in the response, the cache is read by the returned
                        // hash; new static data is saved under that hash.
                        if(staticData == null)
                        {
                            StaticData.Current = _staticDataCache.Load(result.StaticDataHash);
                        }
                        else
                        {
                            StaticData.Current = staticData;
                            _staticDataCache.Save(result.StaticDataHash, staticData);
                        }

                        AppModel.InitUser(result.User, result.UserFriendIds);
                        AppModel.Chat.Init(result.ChatUsersPerRadioRoom, result.ChatMaxMessagesPerRoom, result.User.Id);

                        // The signed-in user's own note is added to the server's UserNotes list
                        // before the update, so it is stored with the others; the list must be
                        // non-null.
                        var userData = new UserNote(result.User, result.SegmentId);
                        result.UserNotes.Add(userData);
                        
                        AppModel.UserNotes.Update(result.UserNotes);
                        AppModel.LocationNotes.Update(result.LocationNotes);
                        AppModel.AllianceNotes.Update(result.AllianceNotes);
                        using (var user = AppModel.EditUser())
                        {
                            // Alliance data is refreshed only for members whose rank is not
                            // Invited.
                            if (user.Alliance.UserAllianceId != null &&
                                user.Alliance.UserRankId != Alliances.Data.AllianceMemberRankId.Invited)
                            {
                                user.Alliance.RefreshAlliance();
                            }
                            user.Shop.SerRessurectionPrices(result.ResurrectionPrices);
                            user.Messages.GlobalMessages = result.LastGlobalMessages;
                            user.Quests.Update(result.Quests);
                            user.Quests.CacheStates();
                            // A missing VipLevelUp counts as false.
                            user.Vip.LevelUpOnSignIn = result.VipLevelUp ?? false;
                        }
                        AppModel.Payments.LoadStore(result.UnityProducts);
                        AppModel.Start();
                        StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.ModelStarted);
                        LoginConnectionStatus.OnOk();

                        AppModel.Social.Facebook.UpdateAccount();
                        // On success it reports the four all-time rating points and the user's
                        // experience to AppModel.Social; the experience is read inside ReadUser.
                        new PostSignInCmd()
                            .IfOk(postSignInCmd =>
                            {
                                var rating =  AppModel.Ratings[AppModel.UserId, Ratings.RatingPeriod.AllTime];
                                var ratings = new System.Collections.Generic.Dictionary<Assets.Model.Common.SocialInteraction.SocialManager.Boadrs, long>
                                {
                                    { Assets.Model.Common.SocialInteraction.SocialManager.Boadrs.Attack, rating.AttackerRating.Points},
                                    { Assets.Model.Common.SocialInteraction.SocialManager.Boadrs.Defence, rating.DefenderRating.Points},
                                    { Assets.Model.Common.SocialInteraction.SocialManager.Boadrs.Robbery, rating.RobberRating.Points},
                                    { Assets.Model.Common.SocialInteraction.SocialManager.Boadrs.RaidLocation, rating.RaidsRating.Points}
                                };
                                using (var user = AppModel.ReadUser())
                                {
                                    ratings.Add(Assets.Model.Common.SocialInteraction.SocialManager.Boadrs.Experience, user.Experience.Experience);
                                }
                                AppModel.Social.ReportRaitings(ratings);
                            })
                            .Execute();
                            

                        // The guard is released and Notifier told of success only after the model
                        // has started.
                        _startedLoginCmd = null;
                        Notifier.OnOk();
                        Notifier.OnFinished();
                        // DeviceManager tracking runs only for sign-ins whose request has no
                        // UrlParams.
                        if (signInCmd.Request.Dto.UrlParams == null) 
                        {
                            DeviceManager.TrackUserSingIn(signInCmd.Request.Dto);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error on SignIn result processing: " + ex, ex);
                        OnSignInFailed(cmd, ex);
                    }
                })
                .IfError(cmd => OnSignInFailed(cmd, null))
                .Execute();
        }

        /// <summary>
        /// Unlike OnAuthenticateFailed, the guard and Notifier are left alone until the user picks
        /// a result. Retry and Relogin both stop the model and send a fresh SignIn() built from
        /// settings, not the redirected command, so the login stays marked as started. Ok and
        /// Logoff give up and restart, and Support also opens the support conversation first. Any
        /// other result does nothing here.
        /// </summary>
        private void OnSignInFailed(IGameCmd cmd, Exception ex)
        {
            try
            {
                LoginConnectionStatus.OnError();
                // An exception from response handling wins over the command's fault.
                FaultDto = ex != null ? new FaultDto(ex) : cmd.Response.FaultDto;
                StaticEvent.DispatchEnqueue(
                    new GlobalEventGameCmdError
                    {
                        Command = cmd,
                        Message = AppModel.Errors.GetMessage(FaultDto, ErrorSource.SignIn),
                        Buttons = AppModel.Errors.GetButtons(FaultDto, ErrorSource.SignIn, false),
                        NativePopup = AppModel.Errors.NeedNativePopup(FaultDto, ErrorSource.SignIn),
                        ResultProcessingAction = result=>
                                                     {
                                                         switch (result)
                                                         {
                                                             case DialogResult.Retry:
                                                                 AppModel.Stop();
                                                                 SignIn();
                                                                 break;
                                                             case DialogResult.Relogin:
                                                             {
                                                                 AppModel.Stop();
                                                                 SignIn();
                                                             }
                                                             break;
                                                             case DialogResult.Ok:
                                                             case DialogResult.Logoff:
                                                                 _startedLoginCmd = null;
                                                                 Notifier.OnError();
                                                                 Notifier.OnFinished();
                                                                 AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                                                                 ViewModel.AppViewModel.Restart();
                                                                 break;
                                                             case DialogResult.Support:
                                                                 _startedLoginCmd = null;
                                                                 Notifier.OnError();
                                                                 Notifier.OnFinished();
                                                                 ViewModel.AppViewModel.Support.ShowConversation();
                                                                 AuthenticateUtils.Option = AuthenticateUtils.AuthOption.InteractionRequired;
                                                                 ViewModel.AppViewModel.Restart();
                                                                 break;
                                                             default:
                                                                 break;
                                                         }
                                                     },
                        TimeoutMs = LoginConnectionStatus.GetTimeout()
                    });
            }
            catch (Exception ex1)
            {
                Log.Error("Critical error on SignIn error handling: " + ex1, ex1);
                ViewModel.AppViewModel.Dialogs.OpenNativeMessageBox("Login", "Critical error on SignIn:\r\n" + ex1.Message + (ex == null ? String.Empty : "\r\n" + ex.Message));
            }
        }
    }
}
