using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Troops
{
    using Troops = Assets.Model.Gameplay.Troops.Troops;

    /// <summary>
    /// What an intelligence order found in the sector: its resources and troops (null when none were detected).
    /// </summary>
    public class IntelligenceResult
    {
        [Json("r")]
        public Resources Resources;
        [Json("t")]
        public Troops Troops;
    }
}
