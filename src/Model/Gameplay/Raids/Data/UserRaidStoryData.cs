using System.Collections.Generic;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Raids.Data
{
    /// <summary>
    /// Per-user story progress, keyed by story id.
    /// </summary>
    public class UserRaidStoryData : IUpdatable<UserRaidStoryData>
    {
        [Json("s")]
        public Dictionary<int, UserStoryInfo> StoryInfoById;

        public void Update(UserEditContext user, UserRaidStoryData other)
        {
            // Replaces the dictionary reference and raises no change event.
            StoryInfoById = other.StoryInfoById;
        }

        public int CalcHash()
        {
            // Throws if StoryInfoById is null.
            return UpdatableUtils.CalcHash(StoryInfoById.Keys) * 397 ^ UpdatableUtils.CalcHash(StoryInfoById.Values, s => s == null ? 0 : s.CompletedStep);
        }
    }
}
