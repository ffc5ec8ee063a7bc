/*
 * Known alliance relation types 0 to 5; None is default.
 */
namespace Assets.Model.Gameplay.Alliances.Data
{
    public enum KnownAllianceType
    {
        None = 0,
        War = 1,
        Enemy = 2,
        Ally = 3,
        NonAggressionPact = 4,
        Challenge = 5
    }
}
