using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// Which of the announcements sent to every player this user has not read yet.
    /// </summary>
    public class UserGlobalMessageData : IUpdatable<UserGlobalMessageData>
    {
        [Json("u")]
        public List<int> UnreadMessageIds = new List<int>();

        public void Update(UserEditContext user, UserGlobalMessageData other)
        {
            UnreadMessageIds = other.UnreadMessageIds ?? new List<int>();
        }

        public int CalcHash()
        {
            return UpdatableUtils.CalcHash(UnreadMessageIds);
        }
    }
}
