/*
 * Fills one popup row and keeps its two actions. Set stores the row's actions and last-row flag,
 * then reads the user to fill the name, trophy view, price, price resource type and owned amount.
 * Use and BuyAndUse invoke the stored actions.
 */
using System;
using System.Linq;

using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Controls.TrophyItems;

namespace Assets.ViewModel.Base.Popups.BuyAndUseItemPopup
{
	public class BuyAndUseItemListItemContext : SimpleContext, ISettableContext<BuyAndUseItemListItemContext.State>
	{
		private Action _useItemAction;
		private Action _buyAndUseItemAction;

		public readonly StringProperty Name = new StringProperty();
		public readonly TrophyItemRegularContext ItemContext = new TrophyItemRegularContext();
		public readonly ResourcesContext ItemPrice = new ResourcesContext();
		public readonly IntProperty PriceResourceType = new IntProperty();
		public readonly IntProperty AvailableAmount = new IntProperty();
		public readonly BoolProperty IsItemAvailable = new BoolProperty();
		public readonly BoolProperty IsLast = new BoolProperty();

		public void Set(State state)
		{
			// The last-row flag and the actions are stored before the user read, so they are kept
			// even when the early return below skips the display fields.
			IsLast.Set(state.IsLast);

			_useItemAction = state.UseItemAction;
			_buyAndUseItemAction = state.BuyAndUseItemAction;

			using (var readUser = AppModel.ReadUserOrUseCurrent())
			{
				int count = state.BlackMarketItemParameters.Count;
				BlackMarketItem item = state.BlackMarketItemParameters.Item;

				// The stack count from the parameters is passed on, and only the first trophy
				// context is used.
				Parameters trophy = TrophiesHelper.GetTrophiesContexts(item, readUser, count).FirstOrDefault();
				if (trophy == null)
					return;

				var price = readUser.Shop.GetBlackMarketItemPrice(item);

				// With no price, PriceResourceType keeps its previous value.
				if (price != null)
					PriceResourceType.Set((int) price.ToResourcesType());

				// This is how many of the item the user already owns; above zero marks the item as
				// available to use directly.
				int availableAmount = readUser.BlackMarket.GetItemsCount(item);
				ItemContext.Set(readUser, trophy);

				Name.Set(item.Name);
				ItemPrice.Set(price, string.Empty);
				IsItemAvailable.Set(availableAmount > 0);
				AvailableAmount.Set(availableAmount);
			}
		}

		public void BuyAndUse()
		{
			// Requires Set to have run first, since it calls the stored delegate directly.
			_buyAndUseItemAction();
		}

		public void Use()
		{
			_useItemAction();
		}

		public class State
		{
			public BlackMarketItemBaseContext.Parameters BlackMarketItemParameters;
			public Action UseItemAction;
			public Action BuyAndUseItemAction;

			public bool IsLast;
		}
	}
}
