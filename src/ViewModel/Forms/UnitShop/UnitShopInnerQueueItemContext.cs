/*
 * Holds one entry of a troop production queue row: the unit's scene object type plus either its
 * order, whose total count is copied into Count, or a bare count. The Set overloads return the
 * instance so they can be chained after construction.
 */
using System;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.UnitShop
{
	public class UnitShopInnerQueueItemContext : SimpleContext
	{
		private TroopsOrder _order;

		public readonly LongProperty Count = new LongProperty();

		public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

		public TroopsOrder Order
		{
			get
			{
				return _order;
			}
		}

		/// <summary>
		/// The order as a reference into the user, for the queue row that reads it again later.
		/// </summary>
		public UserRef<TroopsOrder> OrderRef { get; private set; }

		/// <summary>
		/// Stores the reference first, then resolves the order through it with the given user and
		/// defers to the type-and-order overload.
		/// </summary>
		public UnitShopInnerQueueItemContext Set(UserReadContext user, SceneObjectType sot, UserRef<TroopsOrder> orderRef)
		{
			OrderRef = orderRef;
			return Set(sot, orderRef.Get(user));
		}

		public UnitShopInnerQueueItemContext Set(SceneObjectType sot, TroopsOrder order)
		{
			if (Type.Value != sot && sot != null)
			{
				Type.Set(sot);
			}
			// A null order keeps the previous one. Count is copied only when the order differs
			// from the stored one, so a repeated Set with the same order does not reread its
			// TotalCount.
			if (null != order && _order != order)
			{
				_order = order;
				Count.Set(_order.TotalCount);
			}
			return this;
		}

		public UnitShopInnerQueueItemContext Set(SceneObjectType sot, long count)
		{
			if (Type.Value != sot && sot != null)
			{
				Type.Set(sot);
			}
			Count.Set(count);
			return this;
		}

		public void OnOpenCallback()
		{
			AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(Type.Value, UnitInfoContext.UnitSource.Default, null, TroopsOwnerType.Own));
		}

	}
}
