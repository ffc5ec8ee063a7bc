/*
 * Sends an alliance id to accept that alliance's invitation, after checking locally that the user
 * has no alliance and holds an invitation from it.
 */
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AcceptAllianceInvitationCmd : UserEditCmd<long, Void>
    {
        public AcceptAllianceInvitationCmd(long allianceId)
        {
            EventCategory = EventCategory.Alliance;
            Init("Alliance.AcceptInvitation", allianceId);
        }

        /// <summary>
        /// The checks run in this order, so a user already in an alliance gets that error even
        /// without a matching invitation.
        /// </summary>
        protected override void Validate(UserReadContext user, long allianceId)
        {
            if (user.Alliance.UserAllianceId.HasValue)
                throw new ClientLogicException(ErrorCode.Alliance_UserAlreadyInAlliance, "User already in alliance");
            var invitation = user.Alliance.UserAllainceInvitations.FirstOrDefault(i => i.AllianceId == allianceId);
            if (invitation == null)
                throw new ClientLogicException(ErrorCode.Alliance_InvitationNotFound, "Alliance invitation not found.");
        }

        /// <summary>
        /// Both edit paths apply the same notifications step; neither changes alliance data here.
        /// </summary>
        protected override void Edit(UserEditContext user, long input, Void output)
        {
            user.Notifications.AcceptAllianceInvitation();
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, long input, Void output)
        {
            user.Notifications.AcceptAllianceInvitation();
        }
    }
}
