/*
 * Serialized event between two alliances, identified by both alliance ids and carrying the public
 * event info.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceEvent {
        [Json("f")] public long FirstAllianceId;
        [Json("s")] public long SecondAllianceId;
        [Json("e")] public AlliancesPublicEventInfo PublicEventInfo;
    }
}
