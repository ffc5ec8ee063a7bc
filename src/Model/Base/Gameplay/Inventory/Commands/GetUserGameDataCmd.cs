using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Loads another user's game data, such as the character and inventory a profile shows.
    /// </summary>
    public class GetUserGameDataCmd : GameCmd<long, GetUserGameDataCmd.Output>
    {
        public class Output
        {
            // The key is this build's choice (no copy holds it).
            [Json("g")] public UserGameData GameData;
        }

        public GetUserGameDataCmd(long userId)
        {
            Init("GetUserGameData", userId);
        }

        /// <summary>
        /// The data is another user's, so nothing local changes; the caller reads the reply.
        /// </summary>
        protected override void OnOk(Output result)
        {
        }
    }
}
