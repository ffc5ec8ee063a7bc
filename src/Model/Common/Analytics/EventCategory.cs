/*
 * Lists the categories an analytics event can belong to, with explicit integer values that start
 * at zero for None.
 */
namespace Assets.Model.Common.Analytics
{
    public enum EventCategory
    {
        None        = 0,
        Shop        = 1,
        Alliance    = 2,
        Gems        = 3,
        Social      = 4,
        Locations   = 5,
        Units       = 6,
        Settings    = 7,
        Bank        = 8,
        Quests      = 9,
        Profile     = 10,
        Hospital    = 11,
        Skills      = 12,
        Buildings   = 13,
        Rate        = 14
    }
}
