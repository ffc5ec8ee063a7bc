/*
 * Worker states 0 to 2; Free is an alias of Ready, 1.
 */
namespace Assets.Model.Gameplay.Users
{
    public enum WorkerState
    {
        Disabled,
        Ready,
        Busy,
        Free = Ready
    }
}
