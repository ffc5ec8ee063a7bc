/*
 * Holds one key row: rarity, chest index and quantity copied from a Params object.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class InventoryKeyItemContext : SimpleContext, ISettableContext<InventoryKeyItemContext.Params>
	{
		public readonly IntProperty KeyRace = new IntProperty();
		public readonly IntProperty KeyRarity = new IntProperty();
		public readonly StringProperty Quantity = new StringProperty();

		public void Set(Params data)
		{
			KeyRarity.Set(data.Rarity);
			KeyRace.Set(data.Type);
			Quantity.Set(data.Quantity);
		}

		public class Params
		{
			/// <summary>
			/// Filled by InventoryChestItemContext with the integer value of the key's rareness.
			/// </summary>
			public int Rarity;
			public int Quantity;
			/// <summary>
			/// The zero-based chest index, shown through KeyRace.
			/// </summary>
			public int Type;
		}
	}
}
