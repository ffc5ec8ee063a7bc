/*
 * Holds the permission type for each member rank. Update replaces the map reference from a newer
 * copy, so both copies then share one dictionary. CalcHash returns 0.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AlliancePermissionData : IUpdatable<AlliancePermissionData> {

        [Json("p")] public Dictionary<AllianceMemberRankId, AlliancePermissionType> PermissionByRank;


        public void Update(UserEditContext user, AlliancePermissionData other) {
            PermissionByRank = other.PermissionByRank;
        }
        

        public int CalcHash() {
            return 0;
        }
    }
}
