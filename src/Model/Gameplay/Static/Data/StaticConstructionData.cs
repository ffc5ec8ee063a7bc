/*
 * Extra construction worker prices, from which the worker cap and next price derive.
 */
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticConstructionData
	{
		[Json("p")]
		public Resources[] ExtraWorkerPrices;

		public int GetWorkerMaxCount()
		{
			return ExtraWorkerPrices.Length + 1;
		}

		public Resources GetWorkerNextPrice(int currentWorkersCount)
		{
			// With 3 prices, 1 worker gets price [0], 3 workers get [2] and 4 get null. The count
			// must be at least 1.
			return currentWorkersCount > ExtraWorkerPrices.Length
				? null
				: ExtraWorkerPrices[currentWorkersCount - 1];
		}
	}
}
