/*
 * Groups a user's social data with the ids of their friends and their Facebook user id.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Common.Settings
{
    public class CommonSocialData
    {
        public UserSocialData Data;
        public List<string> FriendIds;
        public string FacebookUserId;
    }
}
