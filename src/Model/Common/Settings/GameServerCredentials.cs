/*
 * Holds what the client needs to talk to the game server, filled in two steps: the authentication
 * reply supplies the social id and the auth key and seed, and the sign-in reply supplies locale,
 * user id, session id and the newest client version. Neither Update sets ClientVersion.
 * ClientVersion is compared with LastClientVersion to tell whether this build is current. A static
 * helper turns a prefixed social id back into a number.
 */
using System;
using Assets.Model.Gameplay.Login;

namespace Assets.Model.Common.Settings
{
    public class GameServerCredentials
    {
        /// <summary>
        /// Prefixes the numeric social id, so SocialId 42 is stored as "um42".
        /// </summary>
        public const string SocialIdFormat = "um{0}";
        public const string UnityMobileIndex = "um";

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
            UserSocialId = string.Format(SocialIdFormat, dto.SocialId);
            AuthKey = dto.GameAuthKey;
            AuthSeed = dto.GameAuthSeed;
        }

        public void Update(SignInResultDto dto)
        {
            Locale = dto.LocaleName;
            UserId = dto.User.Id;
            SessionId = dto.SessionId;
            LastClientVersion = dto.LastClientVersion;
        }

        /// <summary>
        /// True when ClientVersion is at least LastClientVersion. It is also true when
        /// ClientVersion is null or not an integer, so an unparsable version never counts as
        /// outdated. For example, "120" against 121 gives false.
        /// </summary>
        public bool CurrentClientVersionIsLatest()
        {
            int currentVersion;
            return !int.TryParse(ClientVersion, out currentVersion) || (currentVersion >= LastClientVersion);
        }

        public static long? TryGetSocialIdFromString(string socialId)
        {
            if (String.IsNullOrEmpty(socialId))
            {
                return null;
            }

            long id;
            // Drops as many leading characters as the prefix has (two) without checking what they
            // are, then parses the rest: "um12345" gives 12345 and "umx" gives null.
            return Int64.TryParse(socialId.Remove(0, UnityMobileIndex.Length), out id) ? id : (long?)null;
        }
    }
}
