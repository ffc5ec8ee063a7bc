/*
 * Serialized static description of a character: id, race, gender, resource price, and localized
 * name and description text, each read from a short JSON key.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class CharacterInfo
    {
        [JsonAttribute("i")] public int Id;
        [JsonAttribute("r")] public Race CharacterRace;
        [JsonAttribute("g")] public Gender CharacterGender;
        [JsonAttribute("p")] public Resources Price;
        [JsonAttribute("n")] public LocalizedText Name;
        [JsonAttribute("d")] public LocalizedText Description;
    }
}
