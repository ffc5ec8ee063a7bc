/*
 * Facebook identity sent in auth requests; each Json attribute gives the field's short wire key.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Login
{
    public class FacebookCredentials
    {
        [Json("i")]
        public string UserId;
        [Json("r")]
        public string InviterId;
        [Json("a")]
        public string AccessToken;
    }
}
