/*
 * Shows the combined attack, defense, intelligence, speed, travel time, capacity and consumption
 * of the troops picked for sending. Set stores the order, target type, target and
 * consumption-limit flag. RefreshParameters must come after Set, because on each refresh it reads
 * those stored fields to choose the speed, time and capacity texts.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Forms.TroopsSending
{
	public class TroopsBattlePrametersContext : SimpleContext
	{
		public readonly LongProperty TotalAttack = new LongProperty();
		public readonly LongProperty TotalDefense = new LongProperty();
		public readonly LongProperty TotalIntelligence = new LongProperty();

		public readonly StringProperty Speed = new StringProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly StringProperty TotalConsumption = new StringProperty();
		public readonly StringProperty ResourceCapacity = new StringProperty();
		public readonly StringProperty ResourceCapacityTitle = new StringProperty();

		public readonly BoolProperty ConsumptionVisibility = new BoolProperty();

		private TroopsOrderId _troopsOrderId;
		private MapObjectTypeId _mapObjectTypeId;
		private long _targetId;
		/// <summary>
		/// When true, the time shows as immediate and the consumption figure is hidden.
		/// </summary>
		private bool _ignoreConsumptionLimit;

		public struct Params
		{
			public IEnumerable<TroopItemContext> Troops;
			public TroopsPayload SelectedSectorTroopsPayload;
			public TroopsPayload SelectedBunkerTroopsPayload;
			public Action LoadLocations;
			public double SelectedTroopsConsumption;
			public double ConsumptionLimit;
		}

		public void Set(TroopsOrderId troopsOrderId, MapObjectTypeId mapObjectTypeId, long targetId, bool ignoreConsumptionLimit)
		{
			ResourceCapacityTitle.Set(TroopsSendingHelper.GetCapabilityText(troopsOrderId));
			// Consumption is hidden when the limit is ignored.
			ConsumptionVisibility.Set(!ignoreConsumptionLimit);

			_troopsOrderId = troopsOrderId;
			_mapObjectTypeId = mapObjectTypeId;
			_targetId = targetId;
			_ignoreConsumptionLimit = ignoreConsumptionLimit;
		}

		public void RefreshParameters(UserReadContext user, Params data)
		{
			float attack, defense, intelligence, antigen;
			// Only troops whose selector value is above zero count toward the totals.
			var selectedTroopList = data.Troops.Where(t => t.SendTroop.InputSelectorValue.Value > 0);
			
			TroopsSendingHelper.CalculateTroopsInfo(user, selectedTroopList, out attack, out defense, out antigen, out intelligence);
			
			// Math.Round rounds halves to even by default, so 12.5 shows as 12 and 13.5 shows as
			// 14.
			TotalAttack.Set((long)Math.Round(attack));
			TotalDefense.Set((long)Math.Round(defense));
			TotalIntelligence.Set((long)Math.Round(intelligence));
			
			Speed.Set(TroopsSendingHelper.GetSpeedString(user, _mapObjectTypeId, data.SelectedSectorTroopsPayload, data.SelectedBunkerTroopsPayload));

			var time = TroopsSendingHelper.GetTroopsTime(user, data.SelectedSectorTroopsPayload, data.SelectedBunkerTroopsPayload, _mapObjectTypeId, _targetId, data.LoadLocations);
			// The time is always computed, with LoadLocations passed on, but when the limit is
			// ignored it is replaced by the localized immediate text.
			Time.Set(_ignoreConsumptionLimit ? Model.Common.Localization.Localizer.Instance.Localize("forms-buildingInfo-immediatelyUpgrade") : time);

			// A robbery shows the total resource capacity; every other order shows the troop
			// amount.
			ResourceCapacity.Set(_troopsOrderId == TroopsOrderId.Robbery 
				? TroopsSendingHelper.GetTotalResCapacity(user, data.SelectedSectorTroopsPayload, data.SelectedBunkerTroopsPayload) 
				: TroopsSendingHelper.GetTotalTroopsAmount(user, data.SelectedSectorTroopsPayload, data.SelectedBunkerTroopsPayload));
			
			// Example: a consumption of 12.3 against a limit of 40 gives "13/40". The limit is
			// printed as it is, so 40.5 shows as 40.5, and the text is set even while
			// ConsumptionVisibility hides it.
			TotalConsumption.Set(string.Format("{0}/{1}", Math.Ceiling(data.SelectedTroopsConsumption), data.ConsumptionLimit));
		}
	}
}
