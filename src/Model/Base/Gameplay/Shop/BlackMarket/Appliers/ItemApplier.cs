/*
 * Base for handlers that put a black market item's effect onto a user's game data and can take it
 * back. Apply builds an undo state for the item, lets the subclass fill it in, and returns it so
 * that Undo can later reverse that state.
 */
using Assets.Model.Gameplay;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using System.Reflection;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Users;

using Assets.Model.Common.Logging;
using ItemUndoState = Assets.Model.Gameplay.Shop.BlackMarket.ItemActivationState;
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
	public abstract class ItemApplier
	{
		protected static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod().DeclaringType);

		public abstract bool IsApplicable(BlackMarketItem item);
		
		protected readonly UserWrapper User;
		protected readonly UserGameData GameData;

		protected ItemApplier(UserWrapper wrapper, UserGameData gameData)
		{
			User = wrapper;
			GameData = gameData.MustBeUpdatable();
		}
		
		/// <summary>
		/// No IsApplicable check is made here; the caller gets back the same state object that was
		/// passed to the protected overload.
		/// </summary>
		public ItemUndoState Apply(BlackMarketItem item, int count)
		{
			var state = new ItemUndoState(item);
			Apply(state, item, count);
			return state;
		}
		
		protected abstract void Apply(ItemUndoState state, BlackMarketItem item, int count);
		
		public abstract void Undo(ItemUndoState state, int count);
	}
}
