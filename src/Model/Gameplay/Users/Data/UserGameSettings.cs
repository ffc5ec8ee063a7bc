/*
 * Holds a user's client preferences: sound, music, display toggles, locale and zoom. Update
 * overwrites all of them from the incoming copy and then queues GameSettings.OnChanged, and
 * CalcHash mixes them into one int.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Users.Data
{
    public class UserGameSettings : IUpdatable<UserGameSettings>
    {
        [Json("s")]
        public bool SoundsEnabled;

        [Json("m")]
        public bool MusicEnabled;

        [Json("l")]
        public bool SlidingSectorEnabled;

        [Json("g")]
        public bool MapGridEnabled;

        [Json("a")]
        public bool AnimationEnabled;

        [Json("f")]
        public bool InteractiveFullScreenMode;

        [Json("c")]
        public string LocaleName;

        [Json("z")]
        public double ZoomValue;

        #region IUpdatable<UserGameSettings> Members

        /// <summary>
        /// OnChanged is queued on every call, even when every value matched, so listeners must
        /// tolerate repeated notifications.
        /// </summary>
        public void Update(UserEditContext user, UserGameSettings other)
        {
            SoundsEnabled = other.SoundsEnabled;
            MusicEnabled = other.MusicEnabled;
            SlidingSectorEnabled = other.SlidingSectorEnabled;
            MapGridEnabled = other.MapGridEnabled;
            AnimationEnabled = other.AnimationEnabled;
            InteractiveFullScreenMode = other.InteractiveFullScreenMode;
            LocaleName = other.LocaleName;
            ZoomValue = other.ZoomValue;

            user.GameSettings.OnChanged.Enqueue();
        }

        /// <summary>
        /// Mixes fields as hash*397 ^ next, with ZoomValue before LocaleName, and a null LocaleName
        /// adds 0. Changing the order or the set of fields changes every resulting value.
        /// </summary>
        public int CalcHash()
        {
            int hash = SoundsEnabled.GetHashCode();
            hash = hash*397 ^ SoundsEnabled.GetHashCode();
            hash = hash*397 ^ MusicEnabled.GetHashCode();
            hash = hash*397 ^ SlidingSectorEnabled.GetHashCode();
            hash = hash*397 ^ MapGridEnabled.GetHashCode();
            hash = hash*397 ^ AnimationEnabled.GetHashCode();
            hash = hash * 397 ^ InteractiveFullScreenMode.GetHashCode();
            hash = hash * 397 ^ ZoomValue.GetHashCode();
            hash = hash*397 ^ (LocaleName != null? LocaleName.GetHashCode() : 0);            
            return hash;
        }
        #endregion
    }
}
