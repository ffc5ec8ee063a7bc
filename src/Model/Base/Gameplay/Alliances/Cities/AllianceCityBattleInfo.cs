using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities
{
    /// <summary>
    /// Result of a battle for an alliance city's technology level, serialized with one-letter JSON
    /// keys.
    /// </summary>
    public class AllianceCityBattleInfo
    {
        /// <summary>
        /// Alliance city id
        /// </summary>
        [JsonAttribute("i")]
        public long CityId;

        /// <summary>
        /// Has it been downgraded?
        /// </summary>
        [JsonAttribute("d")]
        public bool Downgraded;

        /// <summary>
        /// New effective technology level
        /// </summary>
        [JsonAttribute("l")]
        public int NewLevel;
    }
}
