using Assets.Dependencies.Network;
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Network.GameServer
{
    /// <summary>
    /// Contains logic common for all cmds
    /// </summary>
    public abstract class GameCmd : BaseGameCmd<GameRequest, GameResponse>
    {
        /// <summary>
        /// Initializes request. When there is no parameter to send
        /// </summary>
        /// <param name="method">Method signature id</param>
        /// <returns>Request</returns>
        protected GameRequest Init(string method)
        {
            // Stores the request on the command and returns it, for requests that take no
            // parameter.
            return Request = new GameRequest(method);
        }
    }
}
