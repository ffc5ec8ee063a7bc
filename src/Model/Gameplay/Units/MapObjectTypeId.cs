/*
 * Three map object kinds, valued 0 to 2 in declared order.
 */
namespace Assets.Model.Gameplay.Units
{
    public enum MapObjectTypeId
    {
        UserOrLocation,
        RaidLocation,
        User
    }
}
