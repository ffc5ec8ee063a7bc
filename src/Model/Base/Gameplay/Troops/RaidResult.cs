using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Troops
{
    using Troops = Assets.Model.Gameplay.Troops.Troops;

    /// <summary>
    /// What a raid brought back: resources and troops taken, and the quest bonus gained.
    /// </summary>
    public class RaidResult
    {
        [Json("r")]
        public Resources ResourcesTaken;
        [Json("t")]
        public Troops Troops;
        [Json("q")]
        public long QuestBonus;
    }
}
