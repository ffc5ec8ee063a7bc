using System.Collections.Generic;
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticSpecialOfferData
	{
		[Json(Key = "n")]
		public int SpecialOffersNumber;

		[Json(Key = "m")]
		public int MaxBoughtOffers;

		[Json(Key = "d")]
		public int SpecialOfferBuyPeriodDays;

		/// <summary>
		/// Limit on the number of objects, keyed by object type id.
		/// </summary>
		[Json(Key = "l")]
		public Dictionary<int, long> ObjectLimitByTypeId;

		[Json(Key = "p")]
		public Resources OffersChangePrice;

		[Json(Key = "u")]
		public int MinimumUserLevel;
	}
}
