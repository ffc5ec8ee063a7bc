using Assets.Serialization;

namespace Assets.Model.Gameplay.Raids.Data
{
    /// <summary>
    /// CompletedStep holds the id of the last story step the user completed.
    /// </summary>
    public class UserStoryInfo
    {
        [Json("s")]
        public int CompletedStep;
    }
}
