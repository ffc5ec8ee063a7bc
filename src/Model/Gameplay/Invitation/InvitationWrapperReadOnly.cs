/*
 * Read-only view of the user's invitation data: sent, accepted and reached-level invitations,
 * counters and flags. Every property except HasData reads InvitationData directly, so HasData must
 * be true before they are used. GetLeftConstructionBlocks compares the blocks held with the static
 * maximum.
 */
using System;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using System.Collections.Generic;

namespace Assets.Model.Gameplay.Invitation
{
    public abstract class InvitationWrapperReadOnly
    {
        protected UserGameData GameData;
        /// <summary>
        /// A static, non-readonly 24-hour span that all instances share and that can be reassigned
        /// at runtime.
        /// </summary>
        public static TimeSpan SendInviteToSamePersonTimeout = TimeSpan.FromHours(24);
        protected InvitationWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        public IEnumerable<SocialInvitation> SentInvitations { get { return GameData.InvitationData.SentInvitations; } }

        public IEnumerable<SocialInvitation> AcceptedInvitations { get { return GameData.InvitationData.AcceptedInvitations; } }

        public IEnumerable<SocialInvitation> ReachedLevelInvitations { get { return GameData.InvitationData.ReachedLevelInvitations; } }

        public bool HasData { get { return GameData.InvitationData != null; } }

        public int InvitedUserCount { get { return GameData.InvitationData.InvitedUserCount; } }

        public bool EligibleForInvitationBonus { get { return GameData.InvitationData.EligibleForInvitationBonus; } }

        public bool InvitedByLink { get { return GameData.InvitationData.InvitedByLink; } }

        public int ConstructionBlocks { get { return GameData.InvitationData.ConstructionBlockCount; } }

        /// <summary>
        /// How many more construction blocks the user may hold, up to the friend hut's total.
        /// </summary>
        public int GetLeftConstructionBlocks()
        {
            // e.g. a maximum of 10 with 7 blocks held gives 3; holding 12 gives 0 because of
            // Math.Max.
            return Math.Max(0, StaticData.Current.MaxConstructionBlocks - ConstructionBlocks);
        }
    }
}
