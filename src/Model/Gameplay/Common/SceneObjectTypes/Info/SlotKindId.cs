/*
 * Slot kinds with gapped numbers: 0, 1, 7, then 9 to 14, then 16 to 18.
 */
namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
	public enum SlotKindId
	{
		CommandCenter,

		Standard,

		Bunker = 7,

		ResourceTitanium = 9,

		ResourceUranium,

		ResourceCredits,

		Turrets,

		Robots,

		Decor,

		Gate = 16,

		Consulate,

		Hospital
	}
}
