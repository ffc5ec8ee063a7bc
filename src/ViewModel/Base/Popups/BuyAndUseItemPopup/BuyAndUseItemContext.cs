/*
 * Builds a timed popup that lists black-market items, each with a "use" and a "buy and use"
 * action. A State subclass supplies pairs of item parameters and actions through GetItems. Set
 * merges those pairs by KeySelector when one is given, puts rows with a positive count first,
 * builds a purchase flow for any row without its own buy action, flags the final row and fills
 * Items. Both row actions close the popup before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;

namespace Assets.ViewModel.Base.Popups.BuyAndUseItemPopup
{
	/// <summary>
	/// Popup context closed by a timer; its State carries the header, description, deadline,
	/// optional grouping key and the item source.
	/// </summary>
	public class BuyAndUseItemContext : CloseByTimerPopupContext<BuyAndUseItemContext.State>
	{
		public readonly StringProperty HeaderText = new StringProperty();
		public readonly StringProperty DescriptionText = new StringProperty();
		public readonly ContextList<BuyAndUseItemListItemContext> Items = new ContextList<BuyAndUseItemListItemContext>();

		protected override void Set()
		{
			HeaderText.Set(CurrentState.Header);
			DescriptionText.Set(CurrentState.Description);

			IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> actions = CurrentState.GetItems();

			// A null item source leaves header and description set but does not touch Items.
			if (actions == null)
				return;

			// Ordering by a bool descending puts rows whose Count is above zero first.
			// OrderByDescending is stable, so each half keeps its source order: counts 0, 3, 0, 1
			// become 3, 1, 0, 0.
			List<BuyAndUseItemListItemContext.State> items =
				GetMerged(actions, CurrentState.KeySelector).OrderByDescending(kv => kv.Key.Count > 0).Select(kv => GetItemState(kv.Key, kv.Value.UseItemAction, kv.Value.BuyAndUseItemAction)).ToList();

			// LastOrDefault gives null for an empty list, so no row is flagged then.
			BuyAndUseItemListItemContext.State last = items.LastOrDefault();
			if (last != null)
				last.IsLast = true;

			Items.Set(items);
		}

		public override void ClosePopup()
		{
			Close(true);
		}

		/// <summary>
		/// Groups entries by the int key from KeySelector, in first-appearance order of keys. A
		/// group whose counts sum above zero collapses to its first entry with a positive count,
		/// which carries the sum. A group summing to zero or less keeps every entry. Example:
		/// counts 0, 2, 3 under one key give one entry, the one that had 2, now with Count 5.
		/// </summary>
		private IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> GetMerged(IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> items,
			Func<BlackMarketItemBaseContext.Parameters, int> keySelector)
		{
			if (items == null)
				return null;

			// Without a selector, nothing is merged.
			if (keySelector == null)
				return items;

			var res = new List<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>>();

			foreach (var group in items.GroupBy(kv => keySelector(kv.Key)))
			{
				var list = group.ToList();

				int count = list.Sum(kv => kv.Key.Count);
				if (count > 0)
				{
					var first = list.FirstOrDefault(kv => kv.Key.Count > 0);

					// Parameters is a class, so this writes the summed count into the caller's own
					// object.
					first.Key.Count = count;
					res.Add(first);
				}
				else
				{
					res.AddRange(list);
				}
			}

			return res;
		}

		/// <summary>
		/// Returns null when there is no use action. With no buy-and-use action given, it builds
		/// one: a purchase command for the item id, started only after the mini-bank confirmation.
		/// That command blocks the waiting view while it runs, runs the use action on success and
		/// unblocks when finished. Both returned actions go through Execute.
		/// </summary>
		private BuyAndUseItemListItemContext.State GetItemState(BlackMarketItemBaseContext.Parameters blackMarketItemParameters, Action useActions, Action buyAndUseAction = null)
		{
			if (useActions == null)
				return null;

			if (buyAndUseAction == null)
			{
				using (var readUser = AppModel.ReadUserOrUseCurrent())
				{
					// The price is read once here, while the user read is open, and captured by
					// the lambda below.
					var itemPrice = readUser.Shop.GetBlackMarketItemPrice(blackMarketItemParameters.Item);
					Action buyItem = new BuyBlackMarketItemCmd(blackMarketItemParameters.ItemId)
						.IfStarting(() => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
						.IfOk(useActions)
						.IfFinished(() => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)).Execute;

					buyAndUseAction = () => BuyAndUse(itemPrice, buyItem);
				}
			}

			return new BuyAndUseItemListItemContext.State
			{
				BlackMarketItemParameters = blackMarketItemParameters,
				UseItemAction = () => Execute(useActions),
				BuyAndUseItemAction = () => Execute(buyAndUseAction),
			};
		}

		private void BuyAndUse(Resources resources, Action callback)
		{
			// The confirmation gets the price, the purchase to run once confirmed, and this
			// popup's deadline.
			AppViewModel.Alerts.Open(PopupType.MiniBank, new MiniBankPurchaseConfirmationContext.State(resources, callback, deadline: CurrentState.Deadline));
		}

		private void Execute(Action action)
		{
			// Closing comes first, so the action always runs after this popup has closed.
			ClosePopup();
			action();
		}

		/// <summary>
		/// Turns caller-supplied pairs into use actions only, so GetItemState builds a purchase
		/// action for each row.
		/// </summary>
		public class CastomState : State
		{
			public IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, Action>> Items;

			public override IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> GetItems()
			{
				return Items.Select(p => new KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>(p.Key, new ItemActions { UseItemAction = p.Value}));
			}
		}

		/// <summary>
		/// Creates a fresh T for each parameters object and exposes its OnUse. The buy action stays
		/// null, so GetItemState builds one. Items are re-read and new contexts created on every
		/// enumeration.
		/// </summary>
		public class UseBlackMarketItemState<T> : State where T : BlackMarketItemBaseContext, new()
		{
			public IEnumerable<BlackMarketItemBaseContext.Parameters> Items;

			public override IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> GetItems()
			{
				foreach (BlackMarketItemBaseContext.Parameters p in Items)
				{
					BlackMarketItemBaseContext blackMarketItem = GetBlackMarketItem(p);
					yield return new KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>(p, new ItemActions { UseItemAction = blackMarketItem.OnUse });
				}
			}

			protected BlackMarketItemBaseContext GetBlackMarketItem(BlackMarketItemBaseContext.Parameters parameters)
			{
				var blackMarketItem = new T();
				blackMarketItem.Set(parameters);

				return blackMarketItem;
			}
		}

		/// <summary>
		/// Works like the base class but also passes the item context's own OnBuyAndUse, which
		/// GetItemState then uses instead of building a purchase.
		/// </summary>
		public class BlackMarketItemState<T> : UseBlackMarketItemState<T> where T : BlackMarketItemBaseContext, new()
		{
			public override IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> GetItems()
			{
				foreach (BlackMarketItemBaseContext.Parameters p in Items)
				{
					BlackMarketItemBaseContext blackMarketItem = GetBlackMarketItem(p);
					yield return new KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>(p,
						new ItemActions {UseItemAction = blackMarketItem.OnUse, BuyAndUseItemAction = blackMarketItem.OnBuyAndUse});
				}
			}
		}

		public abstract class State : IDeadlineState
		{
			public string Header;
			public string Description;
			public DateTime? Deadline { get ; set ; }

			/// <summary>
			/// Optional grouping key used for merging; null turns merging off.
			/// </summary>
			public Func<BlackMarketItemBaseContext.Parameters, int> KeySelector;

			public abstract IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> GetItems();
		}

		public class ItemActions
		{
			public Action UseItemAction;
			public Action BuyAndUseItemAction;
		}
	}
}
