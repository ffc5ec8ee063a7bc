using Assets.Model.Gameplay.Locations;

namespace Assets.Model.Base.Gameplay.Alliances.Cities
{
    /// <summary>
    /// A part of the alliance city that is refreshed from the city's location.
    /// </summary>
    public interface IAllianceCityWrapper
    {
        void InitImpl(Location city);
    }
}
