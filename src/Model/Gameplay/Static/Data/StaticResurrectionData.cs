/*
 * Holds resurrection settings read from JSON. These are a day limit, loss and black-market price
 * percentages, and minimum and maximum discount bounds. They also include paired A, B and C ratio
 * coefficients, gold-money amounts for the minimum, average and maximum discount, and a fixed
 * discount. No price formula is in this class; it only carries the numbers.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticResurrectionData
	{
		[Json("d")]
		public double TroopsResurrectionDaysLimit;

		[Json("l")]
		public int LossesResurrectionPercents;

		[Json("p")]
		public int BlackMarketPriceResurrectionPercents;

		[Json("i")]
		public int PriceCalcDiscountMin;

		[Json("a")]
		public int PriceCalcDiscountMax;

		[Json("q")]
		public int PriceCalcRatioA1;

		[Json("r")]
		public int PriceCalcRatioA2;

		[Json("m")]
		public int PriceCalcRatioC1;

		[Json("n")]
		public int PriceCalcRatioC2;

		[Json("o")]
		public int PriceCalcRatioB1;

		[Json("t")]
		public int PriceCalcRatioB2;

		[Json("x")]
		public int GoldMoneyForMinDiscount;

		[Json("y")]
		public int GoldMoneyForAverageDiscount;
		
		[Json("z")]
		public int GoldMoneyForMaxDiscount;

		[Json("s")]
		public int StaticDiscount;
	}
}
