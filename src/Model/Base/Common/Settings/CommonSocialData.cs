/*
 * Groups a user's social profile data, friend id list and network connection into one holder.
 */
namespace Assets.Model.Base.Common.Settings
{
    using System.Collections.Generic;
    using Assets.Model.Gameplay.Users.Data;

    public class CommonSocialData
    {
        public UserSocialData Data;
        public List<string> FriendIds;
        public NetworkConnectionDto NetworkConnectionDto;
    }
}
