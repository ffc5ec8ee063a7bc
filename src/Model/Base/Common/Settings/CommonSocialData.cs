namespace Assets.Model.Base.Common.Settings
{
    using System.Collections.Generic;
    using Assets.Model.Base.Gameplay.Logging;
    using Assets.Model.Base.Gameplay.Users.Data;

    public class CommonSocialData
    {
        public UserSocialData Data;
        public List<string> FriendIds;
        public NetworkConnectionDto NetworkConnectionDto;
    }
}
