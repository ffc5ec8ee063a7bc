/*
 * Sector skin statuses numbered 0 (Normal, the default) to 3 (New).
 */
namespace Assets.Model.Gameplay.SectorScene
{
	public enum SectorSkinTypeStatuses
	{
		Normal,

		Invisible,

		ForceDisabled,

		New
	}
}
