using System;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// Which alliance resources a resource pack gives; a pack of both has both flags.
    /// </summary>
    [Flags]
    public enum AllianceResourcePackType
    {
        Cash = 1,
        TechPoints = 2
    }
}
