using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Raids.Data
{
    /// <summary>
    /// Rewards for a story step location; Troops and Resources may be null.
    /// </summary>
    public class RaidLocationStoryBonus
    {
        [Json("r")]
        public Resources Resources;

        [Json("t")] 
        public Troops.Troops Troops;

        [Json("s")] 
        public int SkillPoints;
    }
}
