// A stand-in for the game's server: its quests, announcements and event rating prizes, read from ServerData.json (the numbers are this stand-in's choice).
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Serialization;

namespace GameServerStub
{
    /// <summary>
    /// "quests" are every quest the stand-in knows (sign-in hands them all to the client; the
    /// user's "qd" holds the states), "messages" the global announcements, "prizes" the places'
    /// prizes of an event's ratings by the event's prototype id.
    /// </summary>
    public sealed partial class ServerData
    {
        [Json("quests")]
        public List<Quest> Quests;

        [Json("messages")]
        public List<GlobalMessage> GlobalMessages;

        [Json("prizes")]
        public Dictionary<int, List<UserPrize>> EventPrizes;
    }
}
