/*
 * Asks the server to remove one member by sending only the user id. After success it removes the
 * same AllianceMember object from the local membership data, which is why the constructor keeps
 * that object.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands {
    public class RemoveFromAllianceCmd : AllianceCmd<long> {
        private readonly AllianceMember _member;

        public RemoveFromAllianceCmd(AllianceMember member) {
            _member = member;
            Init("Alliance.RemoveFromAlliance", member.UserId);
        }
        

        protected override void OnOkPartial() {
            using (var user = AppModel.EditUser()) {
                user.Alliance.Membership.RemoveMember(_member);
            }
        }
    }
}
