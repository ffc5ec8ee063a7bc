/*
 * Static definition of a caravan capacity boost: its price, period and boost value.
 */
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

		/// <summary>
		/// Exposes TypeId under the name Id.
		/// </summary>
		public CaravansCapacityBoostTypeId Id { get { return TypeId; } }

		/// <summary>
		/// The boost as a fraction: BoostValue is in percent.
		/// </summary>
		public double Coefficient { get { return BoostValue / 100.0; } }

		/// <summary>
		/// Casts the BlackCrystals amount of Price to int, dropping any fraction.
		/// </summary>
		public int ProtoCrystalsPrice { get { return (int)Price.BlackCrystals; } }
	}
}
