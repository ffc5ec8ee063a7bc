/*
 * Cancels an invitation the alliance sent to a user. The request carries only the user id, while
 * the stored invitation object is what gets removed from local membership on success.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class CancelAllianceInvitationCmd : AllianceCmd<long>
    {
        private readonly AllianceInvitation _invitation;

        public CancelAllianceInvitationCmd(AllianceInvitation invitation)
        {
            _invitation = invitation;

            Init("Alliance.CancelInvitation", invitation.UserId);
        }


        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.Membership.RemoveInvitation(_invitation);
            }
        }
    }
}
