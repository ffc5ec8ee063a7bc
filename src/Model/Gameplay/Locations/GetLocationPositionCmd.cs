/*
 * Asks the game server for the map coordinates of the location with the given tower number. The
 * reply carries X and Y as doubles, and OnOk takes no action on it.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations
{
    public class GetLocationPositionCmd : GameCmd<GetLocationPositionCmd.Input, GetLocationPositionCmd.Output>
    {
        public GetLocationPositionCmd(int towerNumber)
        {
            // The tower number is the only request field and is serialized under the key "n".
            Init("GetLocationPosition", new Input {TowerNumber = towerNumber});
        }

        protected override void OnOk(Output result)
        {
        }

        public class Input
        {
            [Json("n")]
            public int TowerNumber;
        }

        public class Output
        {
            [Json("x")]
            public double X;

            [Json("y")]
            public double Y;
        }
    }
}
