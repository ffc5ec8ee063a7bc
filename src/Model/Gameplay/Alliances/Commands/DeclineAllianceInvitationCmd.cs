/*
 * Declines an invitation the user received from an alliance. PreEdit removes it locally by
 * alliance id and Undo restores the stored invitation object, so the whole invitation is kept
 * while only the alliance id is sent.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class DeclineAllianceInvitationCmd : UserEditCmd<long, Void>
    {
        private readonly UserAllianceInvitation _invitation;

        public DeclineAllianceInvitationCmd(UserAllianceInvitation invitation)
        {
            EventCategory = Assets.Model.Common.Analytics.EventCategory.Alliance;
            _invitation = invitation;

            Init("Alliance.DeclineInvitation", invitation.AllianceId);
        }

        protected override void PreEdit(UserEditContext user, long input)
        {
            user.Alliance.RemoveUserInvitation(_invitation.AllianceId);
        }

        protected override void Undo(UserEditContext user, long input)
        {
            user.Alliance.AddUserInvitation(_invitation);
        }
    }
}
