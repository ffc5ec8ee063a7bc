using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Common.Analytics;
using Assets.Model.Network.GameServer.Dto;

namespace Assets.Model.Gameplay.Facebook
{
    /// <summary>
    /// Stores the given social id as the user's inviter. Has no output.
    /// </summary>
    public class SetUserInviterCmd : UserEditCmd<SetUserInviterCmd.Input, Void>
    {
        public class Input
        {
            [Json("i")] public string InviterSocialId;
        }

        public SetUserInviterCmd(string socialId)
        {
            EventCategory = EventCategory.Profile;

            Init("SetUserInviter", new Input { InviterSocialId = socialId });
        }

        protected override void Edit(UserEditContext user, Input input, Void output)
        {
            // Overwrites any earlier inviter. A null id is stored as given.
            user.RawGameData.CommonData.InviterSocialId = input.InviterSocialId;
        }
    }
}
