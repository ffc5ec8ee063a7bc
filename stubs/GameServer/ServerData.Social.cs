// A stand-in for the game's server: the other players, alliances and chat rooms it holds, read from ServerData.json.
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Chat.Data;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Serialization;

namespace GameServerStub
{
    /// <summary>
    /// The people of the social jobs (profile, alliances, mail, chat, ratings), in the program's own
    /// wire format: the other users' notes and rating points, the alliances (note and game data),
    /// and the messages already in the chat rooms.
    /// </summary>
    public sealed partial class ServerData
    {
        [Json("users")]
        public List<UserNote> OtherUsers;

        /// <summary>
        /// All-time points of each rating type ("1" attack ... "10" alliance level) by user or
        /// alliance id.
        /// </summary>
        [Json("ratings")]
        public Dictionary<string, Dictionary<string, long>> RatingPoints;

        [Json("alliances")]
        public List<StandInAlliance> Alliances;

        /// <summary>
        /// The messages already in each chat room, by room id ("m.1" the radio, "a.1" alliance 1).
        /// </summary>
        [Json("chat")]
        public Dictionary<string, List<ChatMessage>> ChatRooms;
    }

    /// <summary>
    /// One alliance as the stand-in keeps it: the note every player sees and its full game data,
    /// and its city, if it has one (the location GetAllianceCity answers and its note on the map).
    /// </summary>
    public sealed class StandInAlliance
    {
        [Json("i")]
        public long Id;

        [Json("n")]
        public AllianceNote Note;

        [Json("d")]
        public AllianceGameData Data;

        [Json("c")]
        public Location City;

        [Json("cn")]
        public LocationNote CityNote;
    }
}
