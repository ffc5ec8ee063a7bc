/*
 * Three troop owners; the last four names alias Own or Foreigh.
 */
namespace Assets.ViewModel.Controls
{
    public enum TroopsOwnerType
    {
        Own,
        Foreigh,
        Ally,
        Mine = Own,
        Enemy = Foreigh,
        OwnTroops = Own,
        EnemyTroops = Foreigh
    }
}
