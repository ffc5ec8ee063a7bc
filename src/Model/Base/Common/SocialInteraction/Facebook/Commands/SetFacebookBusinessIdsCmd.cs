/*
 * Game-server command that sends an already serialized business-id string and expects no result
 * body.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
    public class SetFacebookBusinessIdsCmd : GameCmdNoResult<string>
    {
        public SetFacebookBusinessIdsCmd(string businessIdsSerialized)
        {
            Init("SetUserFacebookBusinessIds", businessIdsSerialized);
        }

        protected override void OnOk()
        {}
    }
}
