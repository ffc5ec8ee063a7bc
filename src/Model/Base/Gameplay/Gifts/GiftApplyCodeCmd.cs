using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Gifts
{
    /// <summary>
    /// Sends a gift code the user typed. The server checks it and gives the gift as a quest, which
    /// comes back with the user's refreshed data; wrong codes count towards the block it keeps.
    /// </summary>
    public class GiftApplyCodeCmd : UserCmd<string, Void>
    {
        public GiftApplyCodeCmd(string code)
        {
            Init("Gifts.ApplyCode", code);
        }
    }
}
