/*
 * Holds a user's social-network profile as JSON-mapped properties, including ids, name, photo,
 * locale, email and a few flags. It has no update or hash logic, so callers read and set the
 * properties directly.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Users.Data
{
    public class UserSocialData
    {
        [Json("f")]
        public string FacebookId { get; set; }

        [Json("g")]
        public string GameCenterId { get; set; }

        [Json("i")]
        public string SocialId { get; set; }

        [Json("n")]
        public string FullName { get; set; }

        [Json("u")]
        public string PhotoUrl { get; set; }

        [Json("x")]
        public string Sex { get; set; }

        [Json("l")]
        public string Locale { get; set; }

        [Json("d")]
        public string CustomData { get; set; }

        [Json("a")]
        public bool IsApproved { get; set; }

        // Keys chosen in the style of the sibling keys; no copy shows them.
        [Json("p")]
        public string ProfileUrl { get; set; }

        [Json("e")]
        public string FacebookEmail { get; set; }

        [Json("m")]
        public bool IncognitoMode { get; set; }

        /// <summary>
        /// Shows only the social id, name, photo URL and sex, leaving out the other ids, locale,
        /// custom data, email and flags.
        /// </summary>
        public override string ToString()
        {
            return string.Format("SI:{0},FullName:{1},Photo:{2},Sex:{3}", SocialId, FullName, PhotoUrl, Sex);
        }
    }
}
