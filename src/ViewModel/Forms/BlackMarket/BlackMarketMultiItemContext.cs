/*
 * A single-item context that also keeps a list of item ids, leaving to subclasses AddIfTheSame,
 * which returns a bool for each item.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using System.Collections.Generic;
namespace Assets.ViewModel.Forms.BlackMarket
{
	public abstract class BlackMarketMultiItemContext : BlackMarketItemContext
	{
		public readonly List<int> Items = new List<int>();

		public abstract bool AddIfTheSame(UserReadContext user, BlackMarketItem item);
	}
}
