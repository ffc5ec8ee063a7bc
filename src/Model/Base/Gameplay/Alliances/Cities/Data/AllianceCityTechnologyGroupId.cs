namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// Group of an alliance city technology, as numbered in static data.
    /// </summary>
    public enum AllianceCityTechnologyGroupId
    {
    }
}
