/*
 * Drives one action-panel tile for a single troop group fixed at construction. Refresh sorts the
 * group into one of three states: training, enabled but empty, or locked. It caches the first
 * order, its unit type and, for a locked group, the first missing technology and building. It also
 * chooses between boosting with owned black market items or with crystals. RefreshOnNormalized
 * reads only the cached order for progress, time left and crystal price. The button handlers
 * likewise act on the state seen at the last Refresh. The tech and building subscriptions fire
 * only for the cached locked types.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Base.Forms.UnitShop;
using Assets.ViewModel.Forms.UnitShop;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Forms.BuildingInfo;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
	public class ActionPanelTrainingItemContext : RefreshableContext
	{
		public readonly IntProperty Group = new IntProperty();
		public readonly IntProperty ActionType = new IntProperty();

		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty BadgeText = new StringProperty();

		public readonly IntProperty TroopsType = new IntProperty();
		public readonly FloatProperty Progress = new FloatProperty();
		public readonly StringProperty TimeLeft = new StringProperty();
		public readonly StringProperty ActionText = new StringProperty();

		public readonly IntProperty BoostCost = new IntProperty();
		public readonly IntProperty BoostType = new IntProperty();

		/// <summary>
		/// Set once in the constructor; Group exposes it as an int for the view.
		/// </summary>
		private readonly TroopsGroupId _currentGroup;
		private ActionTypes _actionType;
		private BoostTypes _boostType;

		/// <summary>
		/// Non-null only while the group is training; OnBoostButtonClick needs it.
		/// </summary>
		private SceneObjectType _currentSot;
		private TroopsOrder _currnetOrder;

		/// <summary>
		/// Assigned only in the locked branch of Refresh. Read by the Subscribe filters and by
		/// OnShowRequiredButtonClick.
		/// </summary>
		private SceneObjectType _lockedTech;
		private SceneObjectType _lockedBuilding;

		/// <summary>
		/// Exposed through ActionType as an int, so the member order fixes the values the view
		/// sees: 0 in progress, 1 empty, 2 locked.
		/// </summary>
		private enum ActionTypes
		{
			GroupInProgress,
			GroupIsEmpty,
			GroupIsLocked,
		}

		/// <summary>
		/// Exposed through BoostType as an int: 0 items, 1 crystals.
		/// </summary>
		private enum BoostTypes
		{
			BoostWithItems,
			BoostWithCrystals
		}

		public ActionPanelTrainingItemContext(TroopsGroupId group)
		{
			_currentGroup = group;
			Group.Set((int)_currentGroup);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable<TroopsOrder>(user.Troops.Factory.OnTroopsOrderChanged);
			// A technology change refreshes only when it matches the cached locked technology.
			// While _lockedTech is null, every such event is ignored.
			Subscriber.Enable<SceneObject>(user.Technologies.OnChanged, o => _lockedTech != null && o.TypeId == _lockedTech.Id);
			Subscriber.Enable<SceneObject>(user.Sector.OnBuildingFinished, o => _lockedBuilding != null && o.TypeId == _lockedBuilding.Id);
			// Owned item counts decide the boost type, so item changes must re-run Refresh.
			Subscriber.Enable(user.BlackMarket.ItemsChanged);
			Subscriber.EnableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			var order = _currnetOrder;
			// Without a training order the tile shows no progress, no time and no price.
			if (order == null)
			{
				Progress.Set(0f);
				TimeLeft.Set(string.Empty);
				BoostCost.Set(0);
				return;
			}

			var time = user.Troops.Factory.GetOrderTotalTimeLeft(order);
			var progress = user.Troops.Factory.GetOrderTotalProgress(order);
			if (progress != null)
			{
				Progress.Set(progress.Value / 100f);
				// Uses the Short format and the same one-second cutoff as the summary panel.
				TimeLeft.Set(time != null && time.Value.TotalSeconds > 1 ? FormatHelper.GetDateTimeString(time.Value, DateFormatModes.Short) : string.Empty);
			}
			else
			{
				Progress.Set(0f);
				TimeLeft.Set(string.Empty);
			}

			// Only the crystal path has a live price. For the item path, Refresh already set
			// BoostCost to 0, and a null price also shows 0.
			if (_boostType == BoostTypes.BoostWithCrystals)
			{
				var boostPrice = user.Shop.GetInstantTroopsOrderPrice(order);
				BoostCost.Set(boostPrice == null ? 0 : (int)boostPrice.GoldMoney);
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			// update currnetOrder
			_currnetOrder = user.Troops.Factory.GetFirstOrder(_currentGroup);

			// No order means empty if ordering is enabled, otherwise locked.
			if (_currnetOrder == null)
			{
				if (user.Troops.Factory.IsOrderEnabled(user, _currentGroup))
				{
					_actionType = ActionTypes.GroupIsEmpty;
				}
				else
				{
					_actionType = ActionTypes.GroupIsLocked;

					// what technologs and buildings we need for unlock it
					var troopsId = TroopsTypeId.InfantryUnit1;
					switch (_currentGroup)
					{
						case TroopsGroupId.Infantry: troopsId = TroopsTypeId.InfantryUnit1; break;
						case TroopsGroupId.Armoured: troopsId = TroopsTypeId.ArmoredUnit1; break;
						case TroopsGroupId.Artillery: troopsId = TroopsTypeId.ArtilleryUnit1; break;
						case TroopsGroupId.Aerospace: troopsId = TroopsTypeId.AirUnit1; break;
					}

					var unitType = StaticData.GetObjectType((int)troopsId);
					// The unit's missing prerequisites are mapped to static types. Only the first
					// technology and the first building among them are kept.
					var missing = user.Buying.GetBuyingObject(unitType).Buyable.MissingObjects.Select(o => StaticData.GetObjectType(o.TypeId));

					var list = missing.ToList();
					_lockedTech = list.FirstOrDefault(type => type.IsTechnology);
					_lockedBuilding = list.FirstOrDefault(type => type.IsBuilding);
				}

				// Cleared so that boost clicks return early unless the group is training.
				_currentSot = null;
			}
			else
			{
				_actionType = ActionTypes.GroupInProgress;
				_currentSot = StaticData.GetObjectType(_currnetOrder.TypeId);
			}

			ActionType.Set((int)_actionType);

			switch (_actionType)
			{
				case ActionTypes.GroupInProgress:
					{
						if (_currentSot == null || _currnetOrder == null) break;
						TroopsType.Set(_currentSot.Id);
						Name.Set(_currentSot.Name);

						var totalCount = _currnetOrder.TotalCount;
						var pendingCount = _currnetOrder.PendingCount;
						// The badge shows done over total. With TotalCount 10 and PendingCount 4
						// it reads "6/10".
						BadgeText.Set(string.Format("{0}/{1}", totalCount - pendingCount, totalCount));

						// These are training-time boost packs that actually carry time. Owning at
						// least one of them switches the tile to item boosting.
						var itemsForGroup = StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketPackType.UpgradeUnitsTrainingTime].Where(item => item.BoostData.TimeSeconds > 0);

						if (itemsForGroup.Any(item => user.BlackMarket.GetItemsCount(item.Id) > 0))
						{
							_boostType = BoostTypes.BoostWithItems;
							// Zeroed here because RefreshOnNormalized updates BoostCost only for
							// crystal boosting.
							BoostCost.Set(0);
						}
						else
						{
							_boostType = BoostTypes.BoostWithCrystals;
						}
						BoostType.Set((int)_boostType);
					}
					break;
				case ActionTypes.GroupIsEmpty:
					Name.Set(TroopsTypeInfoHelper.GetUnitGroup(_currentGroup));
					BadgeText.Set(string.Empty);
					ActionText.SetLocalizedValue("controls-actionPanel-training-toUnitsShop");
					break;
				case ActionTypes.GroupIsLocked:
					Name.Set(TroopsTypeInfoHelper.GetUnitGroup(_currentGroup));
					BadgeText.Set(string.Empty);
					ActionText.SetLocalizedValue("controls-actionPanel-training-open");
					break;
			}
		}

		public void OnBoostButtonClick() // boost with items or boost with crystals
		{
			// Returns early unless the last Refresh found a training order and its type.
			if (_currnetOrder == null || _currentSot == null) return;
			// The using block disposes the user read when the handler ends.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var orderRef = new UserRef<TroopsOrder>(user, _currnetOrder);
				var priceFroOrder = user.Shop.GetInstantTroopsOrderPrice(_currnetOrder);

				// TROOP-21352 - Сначала информер с предложением потратить товар
				if (_boostType == BoostTypes.BoostWithItems)
				{
					// Item boosting opens the boost form with the order reference and the unit
					// type id.
					AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(orderRef, _currentSot.Id));
				}
				else if (_boostType == BoostTypes.BoostWithCrystals)
				{
					// Crystal boosting hands the price to MiniBankHelper, and the boost command's
					// Execute is passed as the OK callback.
					MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
					{
						Price = priceFroOrder,
						OnOkCallback = new Model.Base.Gameplay.Shop.Commands.BuyTroopsOrderBoostCmd(orderRef).Execute
					});
				}
			}
		}

		public void OnActionButtonClick() //show units shop or show required (tech or building)
		{
			// Training and empty groups both open the unit shop; a locked group opens its
			// requirement instead.
			switch (_actionType)
			{
				case ActionTypes.GroupInProgress:
				case ActionTypes.GroupIsEmpty:
					OnShowUnitsShopButtonClick();
					break;
				case ActionTypes.GroupIsLocked:
					OnShowRequiredButtonClick();
					break;
			}
		}

		public void OnShowUnitsShopQueueButtonClick()
		{
			// Opens the queue tab whatever this tile's group is.
			AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(UnitShopBaseContext.Tab.Queue)); 
		}
		
		private void OnShowUnitsShopButtonClick()
		{
			// Infantry is the fallback for any group value not listed below.
			var tabToShow = UnitShopBaseContext.Tab.Infantry;
			switch (_currentGroup)
			{
				case TroopsGroupId.Infantry: tabToShow = UnitShopBaseContext.Tab.Infantry; break;
				case TroopsGroupId.Armoured: tabToShow = UnitShopBaseContext.Tab.Armoured; break;
				case TroopsGroupId.Artillery: tabToShow = UnitShopBaseContext.Tab.Artillery; break;
				case TroopsGroupId.Aerospace: tabToShow = UnitShopBaseContext.Tab.Aerospace; break;
			}

			AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(tabToShow));
		}

		private void OnShowRequiredButtonClick()
		{
			// A missing technology takes priority over a building. If neither was found, the click
			// does nothing.
			if (_lockedTech != null)
			{
				AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(_lockedTech));
				return;
			}

			if (_lockedBuilding != null)
			{
				RelatedObjItemContext.ShowRequiredBuilding(_lockedBuilding, false);
			}
		}
	}
}
