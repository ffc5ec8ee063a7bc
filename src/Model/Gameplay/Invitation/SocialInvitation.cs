using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Invitation
{
    /// <summary>
    /// Date is null until it is stamped by SendSocialInvitationCmd or set by the server.
    /// </summary>
    public class SocialInvitation
    {
        [Json("i")]
        public string UserSocialId;

        [Json("u")]
        public long? UserId;

        [Json("n")]
        public string Name;

        [Json("d")]
        public DateTime? Date;

        [Json("p")]
        public string AvatarUrl;
    }
}
