using Assets.Serialization;

namespace Assets.Model.Gameplay.Raids.Data
{
    /// <summary>
    /// Points a location at one story and one step within it.
    /// </summary>
    public class RaidLocationStoryInfo
    {
        [Json("i")]
        public int StoryId;

        [Json("s")]
        public int StepId;
    }
}
