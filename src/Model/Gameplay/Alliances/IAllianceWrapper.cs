/*
 * A contract for refreshing an implementer from an Alliance through UpdateImpl.
 */
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.Model.Gameplay.Alliances
{
    public interface IAllianceWrapper
    {
        void UpdateImpl(Alliance alliance);
    }
}
