using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class CaravansCapacityBoostType
	{
		[Json("i")]
		public CaravansCapacityBoostTypeId TypeId;

		[Json("r")]
		public Resources Price;

		[Json("p")]
		public double Period;

		[Json("b")]
		public int BoostValue;
	}
}
