/*
 * Three notification states; Enabled is 0, so the default value is enabled.
 */
namespace Assets.Model.Gameplay.Misc
{
	public enum NotificationState
	{
		Enabled = 0,

		EnabledWithoutSound = 1,

		Disabled = 2
	}
}
