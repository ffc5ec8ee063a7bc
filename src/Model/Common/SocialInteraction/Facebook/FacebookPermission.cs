/*
 * One entry of a /me/permissions response: a permission name and its status.
 */
using Assets.Serialization;

namespace Assets.Model.Common.SocialInteraction.Facebook
{
    public class FacebookPermission
    {
        [Json("permission")]
        public string Name;

        [Json("status")]
        public string Status;
    }
}
