/*
 * Member states: 0 to 4, then global states at 10 and 11.
 */
namespace Assets.Model.Gameplay.Alliances.Data
{
    public enum AllianceMemberStateId
    {
        None = 0,
        Attack = 1,
        Defense = 2,
        Resource = 3,
        Scientific = 4,
        GlobalAttack = 10,
        GlobalDefense = 11
    }
}
