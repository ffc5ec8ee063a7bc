/*
 * Troop kinds 0 to 3; Defence is an alias with Defensive's value, 1.
 */
namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
	public enum TroopsKindId
	{
		Attacking,

		Defensive,

		Recon,
		All,
		Defence = Defensive
	}
}
