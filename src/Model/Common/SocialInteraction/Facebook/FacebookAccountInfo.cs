/*
 * Maps a Facebook Graph user object onto fields through Json attributes, so each attribute name
 * must match the Graph key exactly; last_name lands in SecondName. The nested picture, permissions
 * and app request objects deserialize into their own types. IsMale is derived from the gender
 * string.
 */
using Assets.Serialization;

namespace Assets.Model.Common.SocialInteraction.Facebook
{
    public class FacebookAccountInfo
    {
        [Json("id")]
        public long Id;

        [Json("name")]
        public string Name;

        [Json("email")]
        public string Email;

        [Json("first_name")]
        public string FirstName;

        [Json("last_name")]
        public string SecondName;

        [Json("locale")]
        public string Locale;

        [Json("link")]
        public string LinkToProfile;

        [Json("timezone")]
        public int TimeZone;

        [Json("gender")]
        public string Gender;

        [Json("picture")]
        public FacebookPicture Picture;

        [Json("permissions")]
        public FacebookPermissions Permissions;

        [Json("apprequests")]
        public FacebookRequests Requests;

        /// <summary>
        /// Only an exact, case-sensitive "female" gives false; null, empty or any other value
        /// counts as male.
        /// </summary>
        public bool IsMale
        {
            get
            {
                return string.IsNullOrEmpty(Gender) || !Gender.Equals("female");
            }
        }
    }

    /// <summary>
    /// The Graph "picture" field: {"data": {"url": ...}}.
    /// </summary>
    public class FacebookPicture
    {
        [Json("data")]
        public FacebookPictureData Data;
    }

    /// <summary>
    /// The inner "data" object of the picture field; Url holds the image address.
    /// </summary>
    public class FacebookPictureData
    {
        [Json("url")]
        public string Url;
    }
}
