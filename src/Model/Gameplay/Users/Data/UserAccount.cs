/*
 * Holds a user's level, resources and experience. Update takes the incoming values and, when
 * UpdatableUtils.Update reports a change to experience or level, reports experience to the social
 * rating board and queues the experience OnChanged event. A level change also updates user notes,
 * records the previous level and queues OnLevelChanged.
 */
using Assets.Model.Gameplay.Common;
using Assets.Model.Common.SocialInteraction;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Users.Data
{
    public class UserAccount : IUpdatable<UserAccount>
    {
        [Json("l")]
        public int Level;

        [Json("r")]
        public Resources Resources;

        [Json("x")]
        public long Experience;

        #region IUpdatable<UserAccount> Members

        public void Update(UserEditContext user, UserAccount other)
        {
            // Resources is taken as is and raises no event of its own.
            Resources = other.Resources;
            // Captured before Level is overwritten so that OldLevel can report the value from
            // before this update.
            int oldLevel = Level;
            bool changedExperience = UpdatableUtils.Update(ref Experience, other.Experience);
            bool changedLevel = UpdatableUtils.Update(ref Level, other.Level);
            // Either flag is enough, so a level change alone still re-reports the current
            // experience.
            if(changedExperience || changedLevel)
            {
                AppModel.Social.ReportRaiting(SocialManager.Boadrs.Experience, Experience);
                user.Experience.OnChanged.Enqueue();
            }
            if(changedLevel)
            {
                AppModel.UserNotes.UpdateLevel(user.Id, Level);
                user.Experience.OldLevel = oldLevel;
                user.Experience.OnLevelChanged.Enqueue();
            }
        }

        public int CalcHash()
        {
            int hash = Level;
            hash = hash * 397 ^ (Resources != null ? Resources.GetHashCode() : 0);
            hash = hash * 397 ^ Experience.GetHashCode();
            return hash;
        }
        #endregion

    }
}
