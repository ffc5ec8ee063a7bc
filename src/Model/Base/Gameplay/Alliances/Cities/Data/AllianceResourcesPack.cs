using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// A pack of alliance resources sold for the user's own resources.
    /// </summary>
    public class AllianceResourcesPack
    {
        [Json("p")] public Resources Price;
        [Json("r")] public AllianceResources Resources;

        /// <summary>
        /// The kinds of alliance resources the pack gives.
        /// </summary>
        public AllianceResourcePackType GetPackType()
        {
            AllianceResourcePackType type = 0;
            if (Resources != null && Resources.Cash > 0)
                type |= AllianceResourcePackType.Cash;
            if (Resources != null && Resources.TechPoints > 0)
                type |= AllianceResourcePackType.TechPoints;
            return type;
        }
    }
}
