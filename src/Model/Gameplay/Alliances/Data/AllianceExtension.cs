/*
 * Serialized option for an alliance member limit: its id, the limit, and a price in resources.
 */
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceExtension {
        [Json("i")] public int Id;
        [Json("l")] public int MembersLimit;
        [Json("p")] public Assets.Model.Gameplay.Common.Resources Price;
    }
}
