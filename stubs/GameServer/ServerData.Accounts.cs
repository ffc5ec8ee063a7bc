// A stand-in for the game's server: the gift codes it accepts, read from ServerData.json (codes and gifts are this stand-in's choice).
using System.Collections.Generic;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Serialization;

namespace GameServerStub
{
    public sealed partial class ServerData
    {
        /// <summary>
        /// Each code opens its gift quest (prototype ids 190000-199999, the client's dynamic gifts).
        /// </summary>
        [Json("giftCodes")]
        public List<GiftCode> GiftCodes;

        public sealed class GiftCode
        {
            [Json("c")] public string Code;
            [Json("q")] public Quest Quest;
        }
    }
}
