/*
 * Holds the user's invitation state as the server sends it: three invitation lists plus counters
 * and flags. Update copies each of the seven fields from another instance, taking over its list
 * references rather than copying the lists. CalcHash folds the same seven fields into one value,
 * so two states can be compared.
 */
using Assets.Serialization;
using System.Collections.Generic;

namespace Assets.Model.Gameplay.Invitation
{
    public class UserInvitationData : IUpdatable<UserInvitationData>
    {
        [Json("s")]
        public List<SocialInvitation> SentInvitations;

        [Json("a")]
        public List<SocialInvitation> AcceptedInvitations;

        [Json("r")]
        public List<SocialInvitation> ReachedLevelInvitations;

        [Json("i")]
        public int InvitedUserCount;

        [Json("e")]
        public bool EligibleForInvitationBonus;

        [Json("l")]
        public bool InvitedByLink;

        [Json("c")]
        public int ConstructionBlockCount;

        public void Update(UserEditContext user, UserInvitationData other)
        {
            // Assigns the other instance's lists directly, so both objects share the same list
            // objects afterwards.
            SentInvitations = other.SentInvitations;
            AcceptedInvitations = other.AcceptedInvitations;
            ReachedLevelInvitations = other.ReachedLevelInvitations;
            InvitedUserCount = other.InvitedUserCount;
            EligibleForInvitationBonus = other.EligibleForInvitationBonus;
            InvitedByLink = other.InvitedByLink;
            ConstructionBlockCount = other.ConstructionBlockCount;
        }

        public int CalcHash()
        {
            // Seeds the hash with the count and mixes in each further field with the 397
            // multiply-xor step; each list's hash is built from its elements' own CalcHash.
            var hash = InvitedUserCount;
            hash = hash * 397 ^ InvitedByLink.GetHashCode();
            hash = hash * 397 ^ EligibleForInvitationBonus.GetHashCode();
            hash = hash * 397 ^ SentInvitations.CalcHash(c => c.CalcHash());
            hash = hash * 397 ^ AcceptedInvitations.CalcHash(c => c.CalcHash());
            hash = hash * 397 ^ ReachedLevelInvitations.CalcHash(c => c.CalcHash());
            hash = hash * 397 ^ ConstructionBlockCount.GetHashCode();
            return hash;
        }
    }
}
