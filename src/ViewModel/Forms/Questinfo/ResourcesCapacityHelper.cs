/*
 * Checks whether a resource reward fits the user's storage before running a callback, and
 * otherwise shows a capacity alert that can lead to a storage building. CheckResourcesLosses reads
 * the user and runs CalculateLosses for each of money, uranium and titanite that has a positive
 * reward. It collects the overflow of each resource into one Resources value. When a resource
 * overflows, CalculateLosses asks CheckResourceStoreBuildings for a storage building to buy or
 * upgrade. After the read context is disposed, the callback runs directly, or from the popup once
 * the player accepts the loss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Forms.Questinfo
{
public static class ResourcesCapacityHelper
{
	/// <summary>
	/// Returns the purchase object when no building of the type exists or when all existing ones
	/// are at max level. Returns null when the number at max level equals the sale limit. Otherwise
	/// it returns the highest-level building not yet at its last level; for example, levels 2 and 4
	/// below a maximum of 5 give the level-4 building.
	/// </summary>
	public static SceneObject CheckResourceStoreBuildings(UserReadContext user, int sotId)
	{
		List<SceneObject> isBuilding = user.Sector.GetBuildingsByType(sotId).ToList();

		SceneObject result = null;
		if(isBuilding.Count == 0)
		{
			result = user.Buying.GetBuyingObject(StaticData.GetObjectType(sotId));
		}
		else
		{
			var maxLevel = isBuilding.Count(b => b.Level == b.MaxLevel);

			if(maxLevel != isBuilding[0].Type.SaleableInfo.Limit)
			{
				if((isBuilding.Count - maxLevel) == 0)
				{
					result = user.Buying.GetBuyingObject(StaticData.GetObjectType(sotId));
				}
				else
				{
					var level = 0;
					foreach(var so in isBuilding.Where(b => b.Level != b.Type.BuildingInfo.LevelInfos.Length))
					{
						// The strict > keeps the first building found among equal levels.
						if(so.Level > level)
						{
							result = so;
							level = so.Level;
						}
					}
				}
			}
		}
		return result;
	}

	public static void CheckResourcesLosses(Resources rewardResources, Action callbackCommand, bool showOkButton = true)
	{
		// building keeps the last storage building that any check found, while so holds only the
		// result of the most recent check that ran.
		UserRef<SceneObject> building;
		int? targetSlot;

		// если не указанны, то сразу событие
		if(rewardResources == null)
		{
			// A null reward cannot overflow anything, so the callback runs at once.
			callbackCommand.DynamicInvoke();
			return;
		}
		
		#region check resources
		targetSlot = null;
		bool resourcesMoney = true;
		bool resourcesTitanite = true;
		bool resourceUranium = true;
		bool resourcesEnough = true;
		building = new UserRef<SceneObject>();
		SceneObjectType sot = null;
		SceneObject so = null;
		var losses = new Resources();

		using(var user = AppModel.ReadUser())
		{
			// если есть деньги, то проверяем их хватает или нет
			if(rewardResources.Money > 0)
			{
				so = CalculateLosses(user, out losses.Money, user.Resources.ResourcesLimit.Money,
									 user.Resources.Raw.Money, rewardResources.Money, out resourcesMoney);

				if(so != null)
					building = UserRef.Make(user, so);
			}

			if(rewardResources.Uranium > 0)
			{
				so = CalculateLosses(user, out losses.Uranium, user.Resources.ResourcesLimit.Uranium,
				                     user.Resources.Raw.Uranium, rewardResources.Uranium, out resourceUranium);

				if(so != null)
					building = UserRef.Make(user, so);
			}

			if(rewardResources.Titanite > 0)
			{
				so = CalculateLosses(user, out losses.Titanite, user.Resources.ResourcesLimit.Titanite,
				                     user.Resources.Raw.Titanite, rewardResources.Titanite, out resourcesTitanite);

				if(so != null)
					building = UserRef.Make(user, so);
			}

			// When storage falls short and the last check found a building, its target slot and
			// type are read here, while the user context is still open.
			if(!resourcesMoney || !resourcesTitanite || !resourceUranium)
			{
				resourcesEnough = false;
				if(so != null)
				{
					targetSlot = user.Sector.GetTargetSlot(building.Get(user).TypeId);
					sot = building.Get(user).Type;
				}
			}
		}
		#endregion

		//если ресурсов достаточно, то вызываем событие, которое привязано
		if(resourcesEnough)
		{
			callbackCommand.DynamicInvoke();
		}
		else
		{
			//если нет доступных построек, для хранения ресурсов соответсвующего кол-ва, то открываем попап, иначе форму информации
			if(so == null)
			{
				// There is no storage building to offer, so the popup only lets the player accept
				// the loss.
				AppViewModel.Popups.Open(PopupType.CapacityAlertPopup, new CapacityAlertPopupContext.State
				{
					ShowOk = showOkButton,
					ResourcesWillLost = losses,
					SetChoice = value =>
					{
						if(value)
							callbackCommand.DynamicInvoke();
					}
				});
			}
			else
			{
				// Level 0 is a building not yet built, so cancelling opens the info form by type
				// and slot. For any other level, cancelling opens the form for the existing
				// building.
				if(so.Level == 0)
				{
					AppViewModel.Popups.Open(PopupType.CapacityAlertPopup, new CapacityAlertPopupContext.State
					{
						ShowCancel = true,
						ShowOk = showOkButton,
						ResourcesWillLost = losses,
						SetChoice = value =>
						{
							if(value)
								callbackCommand.DynamicInvoke();
							else
							AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(sot, targetSlot));
						}
					});
				}
				else
				{
					AppViewModel.Popups.Open(PopupType.CapacityAlertPopup, new CapacityAlertPopupContext.State
					{
						ShowCancel = true,
						ShowOk = showOkButton,
						ResourcesWillLost = losses,
						SetChoice = value =>
						{
							if(value)
								callbackCommand.DynamicInvoke();
							else
								AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(building));
						}
					});
				}
			}
		}
	}

	static SceneObject CalculateLosses(UserReadContext user, out double losses,
								   double limit, double rawValue,
								   double rewardValue, out bool resourceCapacityEnough)
	{
		SceneObject so = null;

		// Example: a limit of 1000, a stored 800 and a reward of 300 give -100, so 100 is lost and
		// the capacity check fails. Any non-negative result means no loss.
		losses = limit - rawValue - rewardValue;

		// если награда превышает лимит
		if(losses < 0)
		{
			losses = Math.Abs(losses);
		}
		else
			losses = 0;

		//если ресурсов не достаточно, то находим хранилище ресурсов подходящего вида для выгрузки в склад
		resourceCapacityEnough = limit - rawValue >= rewardValue;
		if(!resourceCapacityEnough)
		{
			so = CheckResourceStoreBuildings(user, 109);
		}
		return so;
	}
}
}
