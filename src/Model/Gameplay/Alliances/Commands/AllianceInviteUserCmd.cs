/*
 * Sends Alliance.InviteUser with the target user id and applies the server's reply to the local
 * alliance membership. The reply may hold an invitation, a member, both or neither, and each part
 * that is present is applied on its own.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceInviteUserCmd : AllianceCmd<long, AllianceInviteUserCmd.Output>
    {
        public AllianceInviteUserCmd(long userId)
        {
            Init("Alliance.InviteUser", userId);
        }


        protected override void OnOkPartial(Output output)
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                // A returned invitation is added as pending, and on this path the sent-invite
                // notification fires only in this case.
                if (output.Invitation != null)
                {
                    user.Alliance.Membership.AddInvitation(output.Invitation);

                    user.Notifications.AllianceInviteSent();
                }

                // A returned member is added straight to the membership list, whether or not an
                // invitation also came back.
                if (output.Member != null)
                {
                    user.Alliance.Membership.AddMember(output.Member);
                }
            }
        }

        protected override void OnOkFull(Output output)
        {
            // No membership change is applied on this path; only the notification is raised.
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Notifications.AllianceInviteSent();
            }
        }

        public class Output
        {
            [Json("i")]
            public AllianceInvitation Invitation;
            [Json("m")]
            public AllianceMember Member;
        }
    }
}
