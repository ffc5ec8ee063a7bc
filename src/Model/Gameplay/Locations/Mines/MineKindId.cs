/*
 * Six mine kinds numbered 0 (Uranium) to 5 (Biochips) in declared order.
 */
namespace Assets.Model.Gameplay.Locations.Mines
{
	public enum MineKindId
	{
		Uranium,

		Titanite,

		Money,

		GoldMoney,

		Artifact,

		Biochips
	}
}
