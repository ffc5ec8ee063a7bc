/*
 * Sends the list of member ids allowed to return tower troops and, after success, stores that list
 * on the local alliance tower data.
 */
using System.Collections.Generic;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands {
    public class SetMembersPermittedToReturnTowerTroopsCmd : AllianceCmd<List<long>> {
        private readonly List<long> _membersIds;

        public SetMembersPermittedToReturnTowerTroopsCmd(List<long> membersIds) {
            _membersIds = membersIds;
            // The current user's alliance segment routes the request. The user scope is closed
            // before the command runs.
            using (var user = AppModel.ReadUserOrUseCurrent()) {
                Init("SetMembersPermittedToReturnTowerTroops", membersIds).SetSegment(user.Alliance.SegmentId);
            }
        }


        protected override void OnOkPartial() {
            using (var user = AppModel.EditUser()) {
                // Stores the caller's list instance itself, not a copy of it.
                user.Alliance.Towers.MembersPermittedToReturnTowerTroops = _membersIds;
            }
        }
    }
}
