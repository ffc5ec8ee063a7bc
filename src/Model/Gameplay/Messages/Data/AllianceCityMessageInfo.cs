using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// What an alliance city message is about: who did it, the city level or technology, and the
    /// alliance resources involved.
    /// </summary>
    public class AllianceCityMessageInfo
    {
        [Json("u")] public long UserInitiator;
        [Json("l")] public int CityLevel;
        [Json("t")] public int TechnologyId;
        [Json("r")] public AllianceResources AllianceResources;
    }
}
