/*
 * Empty unit state type that has no fields of its own.
 */
namespace Assets.Model.Gameplay.Units.States
{
    public class UnitStateInSector
    {
    }
}
