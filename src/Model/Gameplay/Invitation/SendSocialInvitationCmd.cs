/*
 * Records social invitations as sent, skipping anyone already invited within the resend timeout.
 * Validate filters the input into _sentInvites and stamps each kept invitation with the normalized
 * time. PreEdit applies them to the user's sent list, either adding new entries or refreshing the
 * date of existing ones while saving the old date. Undo reverts exactly those changes, and Edit
 * replaces the whole invitation data with the server's Output. Validate has to run first, because
 * PreEdit and Undo both walk the list it builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Invitation;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Invitation
{
    public class SendSocialInvitationCmd : UserEditCmd<SocialInvitation[], SendSocialInvitationCmd.Output>
    {
        /// <summary>
        /// Invitations that passed Validate, each with its previous date; shared by Validate,
        /// PreEdit and Undo.
        /// </summary>
        private List<InvitationInfo> _sentInvites;

        public SendSocialInvitationCmd(params SocialInvitation[] invitations)
        {
            EventCategory = EventCategory.Social;
            Init("SendSocialInvitation", invitations);
        }
        
        protected override void Validate(UserReadContext user, SocialInvitation[] input)
        {
            _sentInvites = new List<InvitationInfo>();

            var curTime = user.Normalization.Time;

            foreach(var inv in input)
            {
                // A previous invitation matches on either name or social id, so agreement on one
                // field is enough to count as the same person.
                var sentInvitation = user.Invitation.SentInvitations.FirstOrDefault
                    (f => f.Name == inv.Name || f.UserSocialId == inv.UserSocialId);
                if (sentInvitation != null)
                {
                    var diff = curTime - sentInvitation.Date;
                    // Skips the person when the stored send date is within the timeout. A stored
                    // entry with no date gives a null difference, so that invitation goes through.
                    if(diff != null && diff < InvitationWrapperReadOnly.SendInviteToSamePersonTimeout)
                        continue;
                }

                // Stamps the caller's own invitation object, so the same instance later added to
                // the sent list carries the send time.
                inv.Date = curTime;

                _sentInvites.Add(new InvitationInfo { Invitation = inv});
            }

            // The command fails only when every invitation was filtered out; duplicates among a
            // larger batch are dropped without an error.
            if(_sentInvites.Count == 0)
                throw new ClientLogicException("Invite to a user has been already sent");
        }

        protected override void PreEdit(UserEditContext user, SocialInvitation[] input)
        {
            foreach (var info in _sentInvites)
            {
                // Matches again in the edit context with the same name-or-id rule, because the
                // entry may be new or may already exist.
                var sent = user.Invitation.SentInvitations.Find(f => f.Name == info.Invitation.Name || f.UserSocialId == info.Invitation.UserSocialId);
                if (sent == null)
                    user.Invitation.SentInvitations.Add(info.Invitation);
                else
                {
                    // Saves the previous date so Undo can put it back; entries added above keep a
                    // null OldTime.
                    info.OldTime = sent.Date;
                    sent.Date = user.Normalization.Time;
                }
            }
        }

        protected override void Edit(UserEditContext user, SocialInvitation[] input, Output output)
        {
            // The server's Output replaces the whole invitation data, including the sent list that
            // PreEdit changed.
            user.Invitation.Update(output.InvitationData);
        }

        protected override void Undo(UserEditContext user, SocialInvitation[] input)
        {
            foreach (var info in _sentInvites)
            {
                // A null OldTime marks an entry that PreEdit added, so it is removed; otherwise
                // the matching entry gets its saved date back.
                if (info.OldTime == null)
                    user.Invitation.SentInvitations.Remove(info.Invitation);
                else
                {
                    var found = user.Invitation.SentInvitations.Find(f => f.Name == info.Invitation.Name || f.UserSocialId == info.Invitation.UserSocialId);
                    if(found != null)
                        found.Date = info.OldTime;
                }
            }
        }

        public class Output
        {
            [Json("i")]
            public UserInvitationData InvitationData;
        }

        /// <summary>
        /// Per-invitation record of what PreEdit changed, read back by Undo.
        /// </summary>
        public class InvitationInfo
        {
            public SocialInvitation Invitation;
            
            /// <summary>
            /// null if Invitation is new
            /// </summary>
            public DateTime? OldTime;
        }
    }
}
