using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Troops
{
    /// <summary>
    /// Outcome of a robbery in a battle report: its status and the resources taken.
    /// </summary>
    public class RobberyResult
    {
        [Json("s")]
        public RobberyStatus Status;
        [Json("r")]
        public Resources Resources;
    }
}
