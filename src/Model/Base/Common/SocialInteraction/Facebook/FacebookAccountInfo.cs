/*
 * Holds the data of a Facebook account and of a Facebook application, read from JSON fields whose
 * keys are given by the Json attributes. FacebookAccountInfo also nests picture, permission and
 * app-request data.
 */
using JetBrains.Annotations;
using Json = Assets.Serialization;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
    [UsedImplicitly]
    public class FacebookAccountInfo
    {
        [Json.Json("id")]
        public long Id;

        [Json.Json("name")]
        public string Name;

        [Json.Json("email")]
        public string Email;

        [Json.Json("first_name")]
        public string FirstName;

        [Json.Json("last_name")]
        public string SecondName;
        
        [Json.Json("locale")]
        public string Locale; // "ru_RU"
        
        [Json.Json("link")]
        public string LinkToProfile;

        [Json.Json("timezone")]
        public int TimeZone;

        [Json.Json("gender")]
        public string Gender;

        [Json.Json("picture")]
        public FacebookPicture Picture;

        [Json.Json("permissions")]
        public FacebookPermissions Permissions;

        [Json.Json("apprequests")]
        public FacebookRequests Requests;

        /// <summary>
        /// Counts a null or empty gender as male; only the exact string "female" gives false, so
        /// "male" or "" both give true.
        /// </summary>
        public bool IsMale { get { return string.IsNullOrEmpty(Gender) || !Gender.Equals("female"); } }
    }

    /// <summary>
    /// Holds an application's id, name and namespace.
    /// </summary>
    public class FacebookApplication
    {
        [Json.Json("id")]
        public long Id;

        [Json.Json("name")]
        public string Name;

        [Json.Json("namespace")]
        public string Namespace;
    }
}
