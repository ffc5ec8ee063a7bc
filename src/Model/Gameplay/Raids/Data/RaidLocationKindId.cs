/*
 * Four raid location kinds, Attacking 0 through Medusa 3.
 */
namespace Assets.Model.Gameplay.Raids.Data
{
	public enum RaidLocationKindId
	{
		Attacking,

		Defensive,
		Ordinary,
		Medusa
	}
}
