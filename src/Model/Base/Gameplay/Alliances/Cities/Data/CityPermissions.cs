using System;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// What the user may do with the alliance city; several flags may be set.
    /// </summary>
    [Flags]
    public enum CityPermissions
    {
        Rename = 1
    }
}
