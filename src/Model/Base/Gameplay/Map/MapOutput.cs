/*
 * Carries the user, location and alliance notes for a map area, serialized under the one-letter
 * JSON keys n, l and a.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Serialization;
using Assets.Model.Gameplay.Locations.Notes;

namespace Assets.Model.Base.Gameplay.Map
{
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
