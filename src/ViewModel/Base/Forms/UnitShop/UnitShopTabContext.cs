/*
 * Tab of the unit shop listing troop types that can be bought for one troop group. The constructor
 * fixes which tab it is, CurrentGroupId maps that tab to a group, and each Refresh rebuilds
 * Collection from static scene object types, filtered to that group and sorted with unlocked types
 * first.
 */
using Assets.Model.Base.Common;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.Extentions;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users.Buying;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
	public class UnitShopTabContext : ConstantTabContext<UnitShopBaseContext.Tab>
	{
		/// <summary>
		/// Set once in the constructor; decides both the reported Data and the group whose troops
		/// are listed.
		/// </summary>
		private readonly UnitShopBaseContext.Tab _tab;

		public readonly ContextList<UnitShopItemContext> Collection = new ContextList<UnitShopItemContext>();

		public override UnitShopBaseContext.Tab Data
		{
			get
			{
				return _tab;
			}
		}

		public UnitShopTabContext(UnitShopBaseContext.Tab tab)
		{
			_tab = tab;
		}

		protected override void Refresh(UserReadContext user)
		{
			Collection.Set(GetTroopsForCurrentTab(user));
		}

		protected Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId CurrentGroupId
		{
			get
			{
				// Infantry is the fallback for any tab value not matched below.
				Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId result = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Infantry;
				switch (_tab)
				{
				case UnitShopBaseContext.Tab.Infantry:
					result = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Infantry;
					break;
				case UnitShopBaseContext.Tab.Armoured:
					result = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Armoured;
					break;
				case UnitShopBaseContext.Tab.Artillery:
					result = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Artillery;
					break;
				case UnitShopBaseContext.Tab.Aerospace:
					result = Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Aerospace;
					break;
				}
				return result;
			}
		}

		protected List<SceneObjectType> GetTroopsForCurrentTab(UserReadContext user)
		{
			// Keeps only types with troop and sale info, a sale limit other than zero, not a
			// strategy unit, and in the current group.
			List<SceneObjectType> list = StaticData.Current.SceneObjectTypes.Where((SceneObjectType sot) => sot.TroopsInfo != null && sot.SaleableInfo != null && sot.SaleableInfo.Limit != 0 && !((TroopsTypeId)sot.Id).IsStrategyUnit() && CurrentGroupId == sot.TroopsInfo.GroupId).ToList();
			// Unlocked types sort before locked ones, then by id: locked id 3 versus unlocked id 7
			// puts 7 first; two unlocked ids 3 and 7 keep 3 first.
			list.Sort(delegate(SceneObjectType left, SceneObjectType right)
			{
				// The buying object is looked up on every comparison, so lock state is read fresh
				// for each pair.
				bool leftLocked = user.Buying.GetBuyingObject(left).Buyable.IsLocked;
				bool rightLocked = user.Buying.GetBuyingObject(right).Buyable.IsLocked;
				if (leftLocked && !rightLocked)
				{
					return 1;
				}
				if (!leftLocked && rightLocked)
				{
					return -1;
				}
				return left.Id.CompareTo(right.Id);
			});
			return list;
		}
	}
}
