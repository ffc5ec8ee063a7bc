/*
 * Seven non-item bonuses numbered 0 (VipActivation2Days) to 6 (ConstructionWorker) in declared
 * order.
 */
namespace Assets.Model.Gameplay.Quests.Data
{
	public enum NonItemBonus
	{
		VipActivation2Days,

		Money3Days25PercentProductionBoost,

		Titanium3Days25PercentProductionBoost,

		Uranium3Days25PercentProductionBoost,

		Protection,

		TroopsAutoHideToBunker,

		ConstructionWorker
	}
}
