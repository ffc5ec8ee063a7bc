/*
 * Three event orderings, implicit values 0 to 2; View is default.
 */
namespace Assets.Model.Gameplay.Alliances.Data
{
    public enum AllianceEventsOrder
    {
        View,
        Desc,
        Asc
    }
}
