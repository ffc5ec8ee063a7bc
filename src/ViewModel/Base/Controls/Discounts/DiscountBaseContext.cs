/*
 * Collects static global-event discounts for a list of discount type ids and lets subclasses
 * present them. The base Refresh gathers each discount that exists and passes the level checks,
 * sets SeveralDiscountsActive, then hands the list to FillInfo. DiscountSimpleContext shows the
 * largest discount, optionally limited to one type, and DiscountTabContext shows one entry for
 * each discount. Each child DiscountInfoContext gets MarkAsDirty as its expiry callback, so an
 * expired discount triggers a new search.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;


namespace Assets.ViewModel.Base.Controls.Discounts
{
	// this class finds discounts in global event
	public class DiscountBaseContext : RefreshableContext
	{
		public class DiscountInfo
		{
			public Discount Discount;
			public StaticDiscountTypeId TypeId;

			public DiscountInfo(Discount discount, StaticDiscountTypeId typeId)
			{
				Discount = discount;
				TypeId = typeId;
			}
		}

		private List<int> _typeIds;

		public readonly BoolProperty HasDiscount = new BoolProperty();
		public readonly BoolProperty SeveralDiscountsActive = new BoolProperty();

		public void Set(List<int> typeIds)
		{
			_typeIds = typeIds;
			MarkAsDirty();
		}

		protected sealed override void Refresh(UserReadContext user)
		{
			List<DiscountInfo> discounts = GetActiveDiscounts(user);
			// A null list means no discounts, so the flag is false for both no entries and one
			// entry.
			SeveralDiscountsActive.Set(discounts != null && discounts.Count > 1);
			FillInfo(user, discounts);
		}

		protected virtual void FillInfo(UserReadContext user, List<DiscountInfo> discounts)
		{
		}

		private List<DiscountInfo> GetActiveDiscounts(UserReadContext user)
		{
			// Returns null, not an empty list, when there are no ids or no matches, so FillInfo
			// overrides must accept null.
			if (_typeIds == null || _typeIds.Count == 0)
				return null;

			List<DiscountInfo> infos = null;

			foreach (int id in _typeIds)
			{
				StaticDiscountTypeId typeId = (StaticDiscountTypeId) id;
				Discount discount = user.GlobalEvents.StaticDiscounts.Get(typeId);
				if (IsDiscountAwailable(user, discount, typeId))
				{
					if (infos == null)
						infos = new List<DiscountInfo>();
					infos.Add(new DiscountInfo(discount, typeId));
				}
			}

			return infos;
		}

		private static bool IsDiscountAwailable(UserReadContext user, Discount discount, StaticDiscountTypeId typeId)
		{
			// Every discount needs the global events level, and black market discounts also need
			// the troops minimal user level.
			if (discount == null || user.Experience.Level < AppModel.Settings.Features.GlobalEventsRangeLevel)
				return false;

			return typeId != StaticDiscountTypeId.BlackMarket || user.Experience.Level >= StaticData.Current.BlackMarketData.TroopsMinimalUserLevel;
		}
	}

	public class DiscountSimpleContext : DiscountBaseContext
	{
		public readonly DiscountInfoContext Discount = new DiscountInfoContext();

		private StaticDiscountTypeId? _selectedTypeId;

		public void Set(List<int> typeIds, StaticDiscountTypeId? selectedTypeId)
		{
			_selectedTypeId = selectedTypeId;
			Set(typeIds);
		}

		protected override void FillInfo(UserReadContext user, List<DiscountInfo> discounts)
		{
			Discount discount = GetDiscount(discounts);

			HasDiscount.Set(discount != null);
			// The state is set even when discount is null, and the child then leaves its texts
			// unchanged.
			Discount.Set(new DiscountInfoContext.State(discount, MarkAsDirty));
		}

		private Discount GetDiscount(IEnumerable<DiscountInfo> discounts)
		{
			if (discounts == null)
				return null;

			Discount maxDiscount = null;
			foreach (var info in discounts)
			{
				if (info == null)
					continue;

				// The type filter runs only after the value comparison, so a selected type still
				// gets its own largest discount: values 10 (type A) and 20 (type B) with A
				// selected give 10.
				if (maxDiscount == null || maxDiscount.Value < info.Discount.Value)
				{
					if (_selectedTypeId != null && info.TypeId != _selectedTypeId)
						continue;

					maxDiscount = info.Discount;
				}
			}

			return maxDiscount;
		}
	}

	public class DiscountTabContext : DiscountBaseContext
	{
		public readonly ContextList<DiscountInfoContext> Discounts = new ContextList<DiscountInfoContext>();

		protected override void FillInfo(UserReadContext user, List<DiscountInfo> discounts)
		{
			// Countdowns are shown only when a single discount is active, and a null list is
			// passed through as null.
			Discounts.Set(discounts?.Select(info => new DiscountInfoContext.State(info.Discount, MarkAsDirty, !SeveralDiscountsActive)));
			HasDiscount.Set(Discounts.Count > 0);
		}
	}
}
