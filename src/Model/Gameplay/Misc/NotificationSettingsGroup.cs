/*
 * Six notification settings groups numbered 0 (Sector) to 5 (Towers).
 */
namespace Assets.Model.Gameplay.Misc
{
	public enum NotificationSettingsGroup
	{
		Sector,

		Alliance,

		MessagesAndCaravans,

		Reinforcement,

		Attacts,

		Towers
	}
}
