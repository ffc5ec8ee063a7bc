/*
 * Cancels the user's own request to join an alliance. PreEdit removes it locally by alliance id
 * and Undo re-adds the stored request object, which is why the full request is kept from
 * construction.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class CancelAllianceRequestCmd : UserEditCmd<long, Void>
    {
        private readonly UserAllianceRequest _request;

        public CancelAllianceRequestCmd(UserAllianceRequest request)
        {
            EventCategory = Assets.Model.Common.Analytics.EventCategory.Alliance;
            _request = request;

            Init("Alliance.CancelRequest", request.AllianceId);
        }

        protected override void PreEdit(UserEditContext user, long input)
        {
            user.Alliance.RemoveUserRequest(_request.AllianceId);
        }

        protected override void Undo(UserEditContext user, long input)
        {
            user.Alliance.AddUserRequest(_request);
        }
    }
}
