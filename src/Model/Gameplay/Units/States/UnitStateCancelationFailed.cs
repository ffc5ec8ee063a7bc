/*
 * Empty unit state type that holds no data and serializes no fields.
 */
namespace Assets.Model.Gameplay.Units.States
{
    public class UnitStateCancelationFailed
    {
    }
}
