/*
 * Asks for one alliance's city as a map Location. It passes the revision the client already knows
 * and routes the request to the given map segment. This class applies nothing from the returned
 * Location to local state.
 */
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay.Locations;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    public class GetAllianceCityCmd : GameCmd<GetAllianceCityCmd.Input, Location>
    {
        public GetAllianceCityCmd(long allianceId, int segment, long knownRevision)
        {
            // The segment goes through SetSegment, not into Input, so it is not part of the
            // serialized payload.
            Init("GetAllianceCity", new Input
            {
                AllianceId = allianceId,
                KnownRevision = knownRevision
            }).SetSegment(segment);

        }

        protected override void OnOk(Location result)
        {

        }

        public class Input
        {
            [JsonAttribute("c")]
            public long AllianceId;
            [JsonAttribute("r")]
            public long KnownRevision;
        }
    }
}
