/*
 * Event categories numbered from zero, so None is the default an unset value takes.
 */
namespace Assets.Model.Base.Common.Analytics
{
    public enum EventCategory
    {
        None,
        Shop,
        Alliance,
        Gems,
        Social,
        Locations,
        Units,
        Settings,
        Bank,
        Quests,
        Profile,
        Hospital,
        Skills,
        Buildings,
        Rate,
    }
}
