/*
 * Extends the troop offer with a quantity selector, tech level and required-objects info.
 * Initialize hooks the buy selector so the shown gold cost and old price follow the chosen amount.
 * Refresh first runs the base refresh, then feeds the type into the buy and requirement contexts
 * and sets the tech level.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.TroopItems
{
	public class BlackMarketTroopsItemExtendedContext : BlackMarketTroopsItemContext
	{
		public readonly UnitRequiredObjectsContext RequiredObjectsContext = new UnitRequiredObjectsContext();
		public readonly UnitInfoBlackMarketContext BuyContext = new UnitInfoBlackMarketContext();
		public readonly IntProperty Level = new IntProperty();

		protected override void Initialize(UserReadContext user)
		{
			base.Initialize(user);
			BuyContext.InputSelectorValue.OnChange += InputSelectorValueOnChange;
		}

		private void InputSelectorValueOnChange()
		{
			IntProperty troopsAmountProperty = BuyContext.InputSelectorValue;
			// PriceInGoldMoney is the per-unit price from the base refresh; a unit price of 150
			// with 4 selected shows 600. The crossed-out old price is scaled the same way, and
			// only when an original price exists.
			GoldMoneyCount.Set(PriceInGoldMoney * troopsAmountProperty);
			if (OriginalPrice != null)
				ItemPrice.SetOldPrice(Resources.FromGoldMoney(OriginalPrice.GoldMoney * troopsAmountProperty));
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);
			// With no type set, the buy and requirement contexts keep their earlier state.
			if (Type.Value == null)
				return;

			BuyContext.Set(Type.Value);

			RequiredObjectsContext.Set(user, Type.Value, Assets.ViewModel.Forms.UnitInfo.UnitInfoContext.UnitSource.BlackMarket);
			// Replaces the name built by the base refresh with the type's plain Name.
			Name.Set(Type.Value.Name);

			var techLevel = TroopsHelper.GetTroopTechLevel(user, Type);
			// A missing tech level is shown as 0.
			Level.Set(techLevel == null ? 0 : techLevel.Value);
		}
	}
}
