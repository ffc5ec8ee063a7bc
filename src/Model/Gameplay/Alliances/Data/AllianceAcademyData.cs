/*
 * Serialized academy settings of an alliance. AcademyWasEverEnabled is nullable, so it may be
 * absent.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceAcademyData {
        [Json("e")] public bool AcademyEnabled;
        [Json("w")] public bool? AcademyWasEverEnabled;
        [Json("u")] public int CurrentCapacity;
    }
}
