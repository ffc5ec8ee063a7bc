/*
 * Holds special offer settings from JSON: offer count, purchase cap and period, per-type object
 * limits, the price to change offers, and the minimum user level.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticSpecialOfferData
	{
		[Json("n")]
		public int SpecialOffersNumber;

		[Json("m")]
		public int MaxBoughtOffers;

		[Json("d")]
		public int SpecialOfferBuyPeriodDays;

		[Json("l")]
		public Dictionary<int, long> ObjectLimitByTypeId;

		[Json("p")]
		public Resources OffersChangePrice;

		[Json("u")]
		public int MinimumUserLevel;
	}
}
