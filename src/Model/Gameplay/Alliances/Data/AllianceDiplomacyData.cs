/*
 * Serialized diplomacy data: a list of statuses, each tying another alliance's id to a status type
 * and a free-text description.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class DiplomaticStatus {
        [Json("i")] public long AllianceId;
        [Json("s")] public DiplomaticStatusTypeId TypeId;
        [Json("d")] public string Description;
    }

    public class AllianceDiplomacyData {
        [Json("s")] public List<DiplomaticStatus> DiplomaticStatuses;
    }
}
