/*
 * Sends a "CreateCity" alliance command carrying the chosen map position. This class does no local
 * checks or edits of its own, and its reply carries no data.
 */
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public class CreateAllianceCityCmd : AllianceCmd<CreateAllianceCityCmd.Input, Void>
    {
        public CreateAllianceCityCmd(MapPos pos)
        {
            Init("CreateCity", new Input
            {
                Pos = pos
            });
        }

        public class Input
        {
            [JsonAttribute("p")]
            public MapPos Pos;
        }
    }
}
