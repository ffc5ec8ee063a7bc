/*
 * Declines one user's request to join the alliance. Only the requesting user's id is sent, and on
 * success the stored request object is removed from the received-request list.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class DeclineAllianceRequestCmd : AllianceCmd<long>
    {
        private readonly AllianceRequest _allianceRequest;

        public DeclineAllianceRequestCmd(AllianceRequest allianceRequest)
        {
            EventCategory = Assets.Model.Common.Analytics.EventCategory.Alliance;
            _allianceRequest = allianceRequest;

            Init("Alliance.DeclineRequest", allianceRequest.UserId);
        }


        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.Membership.RemoveRequestReceived(_allianceRequest);
            }
        }
    }
}
