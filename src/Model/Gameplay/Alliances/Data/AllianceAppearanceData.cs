/*
 * Serialized appearance of an alliance: a short name, two description texts and a logo string.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data {
    public class AllianceAppearanceData {
        [Json("s")] public string ShortName;
        [Json("d")] public string Description;
        [Json("e")] public string ExtendedDescription;
        [Json("f")] public string Logo;
    }
}
