/*
 * Backs the queue tab: four queue blocks, one per troop group, and a flag telling whether all four
 * production queues are empty. Initialize binds each block to its group and title key, and Refresh
 * recomputes the flag from the factory's first orders.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.UnitShop;

namespace Assets.ViewModel.Forms.UnitShop
{
	public class UnitShopQueueTabContext : RefreshableContext
	{
		public readonly UnitShopQueueItemContext InfantryQueue = new UnitShopQueueItemContext();

		public readonly UnitShopQueueItemContext ArmouredQueue = new UnitShopQueueItemContext();

		public readonly UnitShopQueueItemContext ArtilleryQueue = new UnitShopQueueItemContext();

		public readonly UnitShopQueueItemContext AerospaceQueue = new UnitShopQueueItemContext();

		public readonly BoolProperty IsEmptyQueue = new BoolProperty();

		protected override void Initialize(UserReadContext user)
		{
			// Each block gets its troop group and the localization key for its title.
			InfantryQueue.Set(new UnitShopQueueItemContext.State { TroopsGroupId = TroopsGroupId.Infantry, NameKey = "forms-unitShop-queueTab-infantryBlock" });
			ArmouredQueue.Set(new UnitShopQueueItemContext.State { TroopsGroupId = TroopsGroupId.Armoured, NameKey = "forms-unitShop-queueTab-armouredBlock" });
			ArtilleryQueue.Set(new UnitShopQueueItemContext.State { TroopsGroupId = TroopsGroupId.Artillery, NameKey = "forms-unitShop-queueTab-artilleryBlock" });
			AerospaceQueue.Set(new UnitShopQueueItemContext.State { TroopsGroupId = TroopsGroupId.Aerospace, NameKey = "forms-unitShop-queueTab-aerospaceBlock" });
		}

		/// <summary>
		/// Troop and order changes trigger a recheck of the empty flag.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable<Assets.Model.Gameplay.Troops.Troops>(user.Troops.OnTroopsChanged);
			Subscriber.Enable<Assets.Model.Gameplay.Troops.TroopsOrder>(user.Troops.Factory.OnTroopsOrderChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			// The queue counts as empty only when none of the four groups has a first order. A
			// single order in any group, for example one artillery order, makes the flag false.
			IsEmptyQueue.Set(!((user.Troops.Factory.GetFirstOrder(TroopsGroupId.Infantry) != null) ||
			                   (user.Troops.Factory.GetFirstOrder(TroopsGroupId.Armoured) != null) ||
			                   (user.Troops.Factory.GetFirstOrder(TroopsGroupId.Artillery) != null) ||
			                   (user.Troops.Factory.GetFirstOrder(TroopsGroupId.Aerospace) != null)));
		}
	}
}
