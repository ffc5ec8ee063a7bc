/*
 * A serialized invitation entry that identifies an invited person by social id, user id, name and
 * avatar, with the send date. CalcHash folds all five fields into one value.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Invitation
{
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

        public int CalcHash()
        {
            // Mixes fields with the multiply-by-397-then-xor step. Null strings contribute 0, and
            // the nullable fields use Nullable's GetHashCode, which is 0 when no value is set.
            var hash = UserId.GetHashCode();
            hash = hash * 397 ^ (UserSocialId != null ? UserSocialId.GetHashCode() : 0);
            hash = hash * 397 ^ (Name != null ? Name.GetHashCode() : 0);
            hash = hash * 397 ^ Date.GetHashCode();
            hash = hash * 397 ^ (AvatarUrl != null ? AvatarUrl.GetHashCode() : 0);
            return hash;
        }
    }
}
