namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// Which alliance resource a resource pack gives.
    /// </summary>
    public enum AllianceResourcePackType
    {
        Cash = 1,
        TechPoints = 2
    }
}
