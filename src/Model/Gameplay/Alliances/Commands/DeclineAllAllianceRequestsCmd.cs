/*
 * Declines every pending join request the alliance has received and, on success, clears all of
 * them from local membership at once.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class DeclineAllAllianceRequestsCmd : AllianceCmd
    {
        public DeclineAllAllianceRequestsCmd()
        {
            Init("Alliance.DeclineAllRequests");
        }


        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.Membership.RemoveAllRequestReceived();
            }
        }
    }
}
