/*
 * Three-state setting; Undefined, the default 0, is distinct from Disabled.
 */
namespace Assets.Model.Gameplay.Users
{
    public enum SettingState
    {
        Undefined,
        Disabled,
        Enabled
    }
}
