// A stand-in for the game's server: the world map's places, read from ServerData.json.
using Assets.Model.Base.Gameplay.Map;
using Assets.Serialization;

namespace GameServerStub
{
    public sealed partial class ServerData
    {
        /// <summary>
        /// The places on the map besides the user's own sector and the other users' (`users`):
        /// free portals ("n"), mines ("l"), in the form GetMap answers them. Positions, names and
        /// ids are this stand-in's choice.
        /// </summary>
        [Json("map")]
        public MapOutput MapPlaces;
    }
}
