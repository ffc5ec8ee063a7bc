/*
 * Lists the four chest types as InventoryChestItemContext entries, rebuilt from the user on every
 * refresh; RefreshContext forces that rebuild by marking the context dirty.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class InventoryKeysContext : RefreshableContext
	{
		public readonly ContextList<InventoryChestItemContext> Chests = new ContextList<InventoryChestItemContext>();

		protected override void Refresh(Model.Gameplay.UserReadContext user)
		{
			Chests.Set(user, GetItems());
		}

		public void RefreshContext()
		{
			MarkAsDirty();
		}

		private static IEnumerable<int> GetItems()
		{
			// Yields 0 to 3, the four indices InventoryChestItemContext maps to technology ids.
			for(var i = 0; i < 4; i++)
			{
				yield return i;
			}
		}
	}
}
