/*
 * Accepts a user's request to join the current alliance by sending the requester's user id. On
 * success, the request leaves the received list and the returned member joins the membership, both
 * in one edit context.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AcceptAllianceRequestCmd : AllianceCmd<long, AllianceMember>
    {
        /// <summary>
        /// Kept so the exact request object can be removed on success.
        /// </summary>
        private readonly AllianceRequest _request;

        public AcceptAllianceRequestCmd(AllianceRequest request)
        {
            _request = request;
            Init("Alliance.AcceptRequest", request.UserId);
        }

        protected override void OnOkPartial(AllianceMember output)
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.Membership.RemoveRequestReceived(_request);
                user.Alliance.Membership.AddMember(output);
            }
        }
    }
}
