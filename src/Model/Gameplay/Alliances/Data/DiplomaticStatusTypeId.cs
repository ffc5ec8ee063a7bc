/*
 * Diplomatic status ids; None at 0 is the default.
 */
namespace Assets.Model.Gameplay.Alliances.Data
{
    public enum DiplomaticStatusTypeId
    {
        None = 0,
        Enemy = 1,
        Ally = 2
    }
}
