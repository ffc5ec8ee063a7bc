/*
 * Sends a rank-to-permission map to the server and, after success, applies that same map to the
 * local alliance permissions.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands {
    public class SaveAlliancePermissionsCmd : AllianceCmd<SaveAlliancePermissionsCmd.Input> {
        private readonly Input _input;

        public SaveAlliancePermissionsCmd(Dictionary<AllianceMemberRankId, AlliancePermissionType> permissions) {
            // The map is kept in _input so that OnOkPartial applies exactly the map that was sent.
            _input = new Input { PermissionByRank = permissions };
            Init("Alliance.SavePermissions", _input);
        }


        protected override void OnOkPartial() {
            using (var user = AppModel.EditUser()) {
                user.Alliance.Permissions.SetPermissions(_input.PermissionByRank);
            }
        }


        public class Input {
            [Json("p")] public Dictionary<AllianceMemberRankId, AlliancePermissionType> PermissionByRank;
        }
    }
}
