using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticResurrectionData
	{
		[Json(Key = "d")]
		public double TroopsResurrectionDaysLimit;

		[Json(Key = "l")]
		public int LossesResurrectionPercents;

		[Json(Key = "p")]
		public int BlackMarketPriceResurrectionPercents;

		[Json(Key = "i")]
		public int PriceCalcDiscountMin;

		[Json(Key = "a")]
		public int PriceCalcDiscountMax;

		[Json(Key = "q")]
		public int PriceCalcRatioA1;

		[Json(Key = "r")]
		public int PriceCalcRatioA2;

		[Json(Key = "m")]
		public int PriceCalcRatioC1;

		[Json(Key = "n")]
		public int PriceCalcRatioC2;

		[Json(Key = "o")]
		public int PriceCalcRatioB1;

		[Json(Key = "t")]
		public int PriceCalcRatioB2;

		/// <summary>
		/// The three gold thresholds go with the min, average and max discounts.
		/// </summary>
		[Json(Key = "x")]
		public int GoldMoneyForMinDiscount;

		[Json(Key = "y")]
		public int GoldMoneyForAverageDiscount;
		
		[Json(Key = "z")]
		public int GoldMoneyForMaxDiscount;

		[Json(Key = "s")]
		public int StaticDiscount;
	}
}
