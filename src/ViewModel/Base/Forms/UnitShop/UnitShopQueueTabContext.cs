/*
 * Queue tab of the unit shop: it always holds four queue blocks, one per troop group, and reports
 * whether all of them are empty. Initialize creates the blocks once from fixed State entries;
 * troop and order change events trigger Refresh, which recomputes IsEmptyQueue by asking the
 * factory for each block's first order.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
	public class UnitShopQueueTabContext : ConstantTabContext<UnitShopBaseContext.Tab>
	{
		public readonly ContextList<UnitShopQueueItemContext> Queues = new ContextList<UnitShopQueueItemContext>();

		public readonly BoolProperty IsEmptyQueue = new BoolProperty();

		public override UnitShopBaseContext.Tab Data
		{
			get
			{
				return UnitShopBaseContext.Tab.Queue;
			}
		}

		protected override void Initialize(Assets.Model.Base.Gameplay.UserReadContext user)
		{
			// Fixed display order: infantry, armoured, artillery, aerospace, each with its own
			// title key.
			Queues.Set(new UnitShopQueueItemContext.State[4]
			{
				new UnitShopQueueItemContext.State
				{
					TroopsGroupId = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Infantry,
					NameKey = "forms-unitShop-queueTab-infantryBlock"
				},
				new UnitShopQueueItemContext.State
				{
					TroopsGroupId = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Armoured,
					NameKey = "forms-unitShop-queueTab-armouredBlock"
				},
				new UnitShopQueueItemContext.State
				{
					TroopsGroupId = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Artillery,
					NameKey = "forms-unitShop-queueTab-artilleryBlock"
				},
				new UnitShopQueueItemContext.State
				{
					TroopsGroupId = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Aerospace,
					NameKey = "forms-unitShop-queueTab-aerospaceBlock"
				}
			});
		}

		protected override void Subscribe(Assets.Model.Base.Gameplay.UserReadContext user)
		{
			Subscriber.Enable(user.Troops.OnTroopsChanged);
			Subscriber.Enable(user.Troops.Factory.OnTroopsOrderChanged);
		}

		protected override void Refresh(Assets.Model.Base.Gameplay.UserReadContext user)
		{
			IsEmptyQueue.Set(IsEmpty(user));
		}

		/// <summary>
		/// Returns false at the first group that has a first order; true only when none of the four
		/// groups has one.
		/// </summary>
		private bool IsEmpty(Assets.Model.Base.Gameplay.UserReadContext user)
		{
			foreach (UnitShopQueueItemContext queue in Queues)
			{
				if (user.Troops.Factory.GetFirstOrder(queue.TroopsGroupId) != null)
				{
					return false;
				}
			}
			return true;
		}
	}
}
