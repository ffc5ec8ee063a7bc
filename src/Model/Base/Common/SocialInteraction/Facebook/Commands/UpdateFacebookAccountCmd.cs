/*
 * Refreshes the user's Facebook profile. It loads the account info, updates the friends list, and
 * checks that the stored Facebook credentials belong to the Facebook session. It then copies name,
 * photo, gender, profile link and email into the social user settings. Next it enqueues the
 * info-update event, and while the app is active it sends the data to the server with
 * UpdateSocialDataCmd. A load failure, a failed check or missing account info each end with error
 * and finished.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
    public class UpdateFacebookAccountCmd : WrapperCmd<string>
    {
        public UpdateFacebookAccountCmd() : base("UpdateFacebookAccountCmd")
        {
        }

        /// <summary>
        /// True only when the current account has Facebook credentials, the Facebook session is
        /// logged in, and both user ids match.
        /// </summary>
        public bool IsConnected {
            get {
                var ca = AppModel.Auth.GetCurrent();
                if (ca == null || ca.FacebookCredentials == null) return false;
                return AppModel.Social.Facebook.IsLoggedIn && ca.FacebookCredentials.UserId == AppModel.Social.Facebook.UserId;
            }
        }

        public override void Execute() {
            Notifier.OnStarting();
            var loadCmd = new LoadFacebookAccountInfoCmd();
            loadCmd
                .IfOk(_ => {
                    // Friends are refreshed before the connection check, so this runs even when
                    // the check then fails.
                    AppModel.Social.Facebook.UpdateFriends();
                    if (!IsConnected) {
                        Notifier.OnError();
                        Notifier.OnFinished();
                        return;
                    }

                    var info = AppModel.Social.Facebook.AccountInfo;
                    if (info == null) {
                        Notifier.OnError();
                        Notifier.OnFinished();
                        return;
                    }

                    var sd = AppModel.Settings.SocialUser.Data;
                    sd.FullName = info.Name;
                    sd.PhotoUrl = info.Picture.Data.Url;
                    sd.Sex = info.Gender;
                    sd.ProfileUrl = info.LinkToProfile;
                    sd.FacebookEmail = info.Email;
                    
                    AppModel.Social.Facebook.OnInfoUpdate.Enqueue();

                    if (AppModel.IsActive) {
                        var cmd = new UpdateSocialDataCmd(sd);
                        // The inner command's OK, error and finished results are passed on to this
                        // wrapper's notifier.
                        cmd
                            .IfOk(c => Notifier.OnOk())
                            .IfError(c => Notifier.OnError())
                            .IfFinished(c => Notifier.OnFinished())
                            .Execute();
                    }
                })
                .IfError(c => {
                    Notifier.OnError();
                    Notifier.OnFinished();
                })
                .Execute();
        }
    }
}
