namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// The sound of a timeline action. While time runs slowed (EffectsController), the sounds of the
    /// timeline actions are played at the slowed time's pitch.
    /// </summary>
    public class PlaySoundTimelineAction
    {
        /// <summary>
        /// The pitch of the sounds of the timeline actions: 1, or the slow-motion time scale.
        /// </summary>
        public static float Pitch = 1f;

        public static void EnableSlowMotion(float timeScale)
        {
            Pitch = timeScale;
        }

        public static void DisableSlowMotion()
        {
            Pitch = 1f;
        }
    }
}
