using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Json;

namespace Assets.Model.Base.Gameplay.Map
{
    /// <summary>
    /// Map content the server returns for an area, split into user, location and alliance notes.
    /// </summary>
    public class MapOutput
    {
        [JsonAttribute("n")]
        public List<UserNote> UserNotes;

        [JsonAttribute("l")]
        public List<LocationNote> LocationNotes;

        [JsonAttribute("a")]
        public List<AllianceNote> AllianceNotes;
    }
}
