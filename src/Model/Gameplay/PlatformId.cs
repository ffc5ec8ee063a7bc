/*
 * Platform ids with implicit values 0 to 3; Unknown is the default.
 */
namespace Assets.Model.Gameplay
{
    public enum PlatformId
    {
        Unknown,
        Web,
        iOS,
        Android
    }
}
