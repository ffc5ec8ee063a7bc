/*
 * Holds the identity and session values the client uses with the game server, filled in two
 * stages. The authentication result supplies the social id and the auth key and seed. The sign-in
 * result supplies locale, user id, session id and the newest client version. The class also
 * compares the running client version with that newest version and parses numeric ids out of
 * prefixed social id strings.
 */
using Assets.Model.Gameplay.Login;
namespace Assets.Model.Base.Common.Settings
{
    using System;
    using Assets.Model.Base.Gameplay.Login;

    public class GameServerCredentials
    {
        public const string UnityMobileIndex = "um";
        public const string FacebookUserIndex = "fb";
        public const string SocialIdFormat = "um{0}";

        public string UserSocialId;
        public string AuthKey;
        public string AuthSeed;
        public string ClientVersion;
        public string Locale;
        public long UserId;
        public string SessionId;
        public int LastClientVersion;

        public void Update(AuthenticateCmd.Output dto)
        {
            DeviceUser user = AppModel.Auth.GetCurrent();
            // Builds the id from the "um" prefix and the current device user's credential id; for
            // example, id 42 gives "um42".
            this.UserSocialId = string.Format(SocialIdFormat, user.Credentials.Id);
            this.AuthKey = dto.Success.GameAuthKey;
            this.AuthSeed = dto.Success.GameAuthSeed;
        }

        public void UpdateLocale(string locale)
        {
            this.Locale = locale;
        }

        public void Update(SignInResultDto dto)
        {
            this.Locale = dto.LocaleName;
            this.UserId = dto.User.Id;
            this.SessionId = dto.SessionId;
            this.LastClientVersion = dto.LastClientVersion;
        }

        public bool CurrentClientVersionIsLatest()
        {
            int currentVersion;
            // A ClientVersion that is not an integer counts as latest. Otherwise, with
            // LastClientVersion 104, "105" gives true and "103" gives false.
            return !int.TryParse(ClientVersion, out currentVersion) || currentVersion >= LastClientVersion;
        }

        public static long? TryGetSocialIdFromString(string socialId)
        {
            if (String.IsNullOrEmpty(socialId))
            {
                return null;
            }

            long id;
            // Drops the first two characters whatever they are, so "um42" and "xx42" both give 42;
            // a non-numeric remainder gives null.
            return Int64.TryParse(socialId.Remove(0, UnityMobileIndex.Length), out id) ? id : (long?)null;
        }
    }
}
