// A stand-in for the game's server: the city's own section of ServerData.json.
using System.Collections.Generic;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace GameServerStub
{
    public sealed partial class ServerData
    {
        /// <summary>
        /// The gold each lost unit of a type costs to bring back; sign-in hands it to the client.
        /// </summary>
        [Json("resurrection")]
        public Dictionary<TroopsTypeId, double> ResurrectionPrices = new Dictionary<TroopsTypeId, double>();
    }
}
