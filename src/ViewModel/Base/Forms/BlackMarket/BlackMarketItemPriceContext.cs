/*
 * Holds the display values for one price: the resource type, the rounded amount, an optional old
 * price, and flags for the discount badge and price visibility.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketItemPriceContext : SimpleContext
	{
		public readonly IntProperty ResourceType = new IntProperty();
		public readonly IntProperty Price = new IntProperty();
		public readonly IntProperty OldPrice = new IntProperty();

		public readonly BoolProperty HasDiscount = new BoolProperty();
		public readonly BoolProperty ShowPrice = new BoolProperty();

		public void Set(Resources resources, bool isOwn)
		{
			// A price is shown only when one exists and the item is not owned; while it is hidden,
			// neither amount is updated.
			ShowPrice.Set((resources != null && !isOwn));
			
			if (resources == null)
				return;

			ResourceType.Set((int)resources.ToResourcesType());
			SetValue(resources, Price);
		}

		public void Set(Resources price, bool isOwn, Resources oldPRice)
		{
			Set(price, isOwn);

			SetOldPrice(oldPRice);
		}

		public void SetOldPrice(Resources oldPRice)
		{
			SetValue(oldPRice, OldPrice);
		}

		void SetValue(Resources resources, Property<int> property)
		{
			if (!ShowPrice)
				return;

			// Both amounts are read in the resource type stored by the last Set call, so
			// SetOldPrice depends on Set having run first. Amounts round half away from zero, so
			// 12.5 shows as 13.
			var value = resources.FromType((ResourceTypeId) ResourceType.Value);

			property.Set((int)Math.Round(value, MidpointRounding.AwayFromZero));
		}
	}
}
