/*
 * Computes the summary figures for a troop-sending form and publishes them through bindable
 * properties. Set runs first and stores the order, target type, target id and whether the
 * consumption limit is ignored. RefreshParameters then combines those stored fields with a Params
 * snapshot of the current selection. Attack, defense and intelligence come from troops with a
 * positive selector value, while speed, time, capacity and troop count come from the general
 * payload. A dynamic mine attack also produces a filling time for the mine.
 */
using System;
using System.Linq;

using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;

using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model;

namespace Assets.ViewModel.Base.Forms.TroopsSending
{
    #region REGION :: PUBLIC CLASSES

    /// <summary>
    /// Понятия:
    /// - Отряд - содержит свое описание, моежт иметь разное кол-во боеспособного состава
    ///			  для разных задач
    /// - Боеспособный состав - состав конкретного отряда, выбранный для определенной операции (outOrderId)
    /// - Операция - id(-и) операций, для которых расчитывается боеспособный состав 
    /// - Параметры операции расчитываются по выбранному составу отрядов.
    /// 
    /// </summary>
	public class TroopsBattlePrametersContext : SimpleContext
	{
        /// <summary>
        /// Snapshot of the form state passed to each RefreshParameters call; the last three fields
        /// are read only when IsDinamicMineAttack is true.
        /// </summary>
        public struct Params
        {
            /// <summary>
            /// Candidate troops; only those whose send selector value is above zero enter the
            /// attack, defense and intelligence sums.
            /// </summary>
            public System.Collections.Generic.IEnumerable<TroopItemContext> Troops;

            /// <summary>
            /// May be null, in which case the troop list handed to the speed, capacity and count
            /// helpers is null too.
            /// </summary>
            public TroopsPayload GeneralTroopsPayload;

            public System.Action LoadLocations;

            public double SelectedTroopsConsumption;

            /// <summary>
            /// Shown as the right-hand side of TotalConsumption, after the rounded-up selected
            /// consumption.
            /// </summary>
            public double ConsumptionLimit;

            public bool IsDinamicMineAttack;

            /// <summary>
            /// Caps how much of Capacity counts toward the filling time.
            /// </summary>
            public double ResourceCount;
            /// <summary>
            /// A value of zero is replaced by 1 before dividing, so the filling time never divides
            /// by zero.
            /// </summary>
            public double MiningSpeed;
            /// <summary>
            /// Key into the dynamic mine coefficients that scale Capacity.
            /// </summary>
            public ResourceTypeId ResourceType;
        }

		/// <summary>
		/// Stored by Set and read by every later refresh, so Set must run before RefreshParameters.
		/// </summary>
		private TroopsOrderId _troopsOrderId;
		private MapObjectTypeId _mapObjectTypeId;
		private long _targetId;

		#region REGION :: COMMON PARAMETERS

        public readonly LongProperty TotalAttack = new LongProperty();

        public readonly LongProperty TotalDefense = new LongProperty();

		public readonly LongProperty TotalIntelligence = new LongProperty();

		public readonly StringProperty Speed = new StringProperty();

        public readonly StringProperty Time = new StringProperty();

		public readonly StringProperty TotalConsumption = new StringProperty();

		public readonly StringProperty ResourceCapacity = new StringProperty();

        public readonly StringProperty ResourceCapacityTitle = new StringProperty();

	    public readonly IntProperty Capacity = new IntProperty();

		public readonly IntProperty TroopsCount = new IntProperty();

        public readonly StringProperty FillingTime = new StringProperty();

        public readonly BoolProperty ConsumptionVisibility = new BoolProperty();

        public readonly BoolProperty ShowQuantity = new BoolProperty();

	    /// <summary>
	    /// When true, consumption is hidden and Time shows a localized immediate-upgrade text
	    /// instead of the computed travel time.
	    /// </summary>
	    private bool _ignoreConsumptionLimit;
		#endregion REGION :: COMMON PARAMETERS

		#region REGION :: AUXILIARY PUBLIC METHODS

        public void Set(TroopsOrderId troopsOrderId, MapObjectTypeId mapObjectTypeId, long targetId, bool ignoreConsumptionLimit, bool isDinamicMineAttack)
        {
			ResourceCapacityTitle.Set(
				TroopsSendingHelper.GetCapabilityText(
					troopsOrderId, mapObjectTypeId, targetId));
            ConsumptionVisibility.Set(!ignoreConsumptionLimit);
            _troopsOrderId = troopsOrderId;
            _mapObjectTypeId = mapObjectTypeId;
            _targetId = targetId;
            _ignoreConsumptionLimit = ignoreConsumptionLimit;
			// ShowQuantity is the inverse of the helper's show-capacity flag for this order and
			// target.
			ShowQuantity.Set(!TroopsSendingHelper.GetShowCapacityFlag(_troopsOrderId, _mapObjectTypeId, _targetId));
        }

	    public void RefreshParameters(UserReadContext user, Params data)
        {
            // Применить расчетные характеристики на основнные параметры.
            float totalAttack,
                totalDefense,
                totalIntelligence,
                totalResourceCapacity;
            TroopsParametersHelper.CalculateTroopsInfo(user, data.Troops.Where(t => t.SendTroop.InputSelectorValue.Value > 0), out totalAttack, out totalDefense, out totalResourceCapacity, out totalIntelligence, data.IsDinamicMineAttack);

            // Sums are rounded to the nearest whole value; with the default Math.Round mode, 2.5
            // becomes 2 and 3.5 becomes 4.
            TotalAttack.Set((long)Math.Round(totalAttack));
            TotalDefense.Set((long)Math.Round(totalDefense));
            TotalIntelligence.Set((long)Math.Round(totalIntelligence));

            var troops = data.GeneralTroopsPayload != null ? data.GeneralTroopsPayload.Troops : null;

            Speed.Set(TroopsParametersHelper.GetSpeedString(user, _mapObjectTypeId, troops, data.IsDinamicMineAttack));

            string timeStr = TroopsParametersHelper.GetTroopsTime(user, data.GeneralTroopsPayload, _mapObjectTypeId, _targetId, data.LoadLocations, data.IsDinamicMineAttack);            
			Time.Set(!_ignoreConsumptionLimit ? timeStr : Localizer.Instance.Localize("forms-buildingInfo-immediatelyUpgrade"));
            ResourceCapacity.Set(TroopsSendingHelper.GetCapabilityValue(user, _troopsOrderId, _mapObjectTypeId, _targetId, troops));
            // Общая потребленность войск
            TotalConsumption.Set(string.Format("{0}/{1}", Math.Ceiling(data.SelectedTroopsConsumption), data.ConsumptionLimit));
            // Количество войск в отряде (юнитов*кол-во)
            TroopsCount.Set(TroopsParametersHelper.GetTotalTroopsAmount(troops));
            // Кол-во ресурса, который возможно унести

            var resourceCapacity = TroopsParametersHelper.GetTotalResCapacity(user, troops, TroopsKindId.Defensive);
			// Capacity starts from the Defensive kind total and is scaled by the coefficient for
			// the resource type when one exists; without a matching coefficient the raw total is
			// kept.
			var coeffs = AppModel.Settings.Features.DynamicMines.GetDynamicMinesResourcesCoeffs();

            //На шахту ставлять стандартную
            double coeff;
            if (coeffs != null && coeffs.TryGetValue(data.ResourceType, out coeff))
            {
				resourceCapacity *= coeff;
            }
            
            // The cast drops the fraction: 1000 * 1.25 gives 1250, while 999 * 1.5 = 1498.5
            // becomes 1498.
            Capacity.Set((int)resourceCapacity);
            
        // For other attacks FillingTime is left untouched, so it keeps whatever value it last
        // held.
        if (!data.IsDinamicMineAttack)
        {
            return;
        }
        // Only the part of the deposit that fits in the capacity is counted.
        var result = Math.Min(data.ResourceCount, (int)Capacity);
        var division = (double)(data.MiningSpeed == 0 ? 1 : data.MiningSpeed);
        // Hours are the mining delay plus carried amount divided by speed; for example, capacity
        // 1500, resource 600, speed 200 and delay 1 give 1 + 600/200 = 4 hours. With no capacity
        // the time is zero.
        var max = (int)Capacity <= 0
                  ? 0
					: AppModel.Settings.Features.DynamicMines.GetMiningDelayHours() + (result / division);

        // A default DateTime has zero ticks, so the ticks after adding max hours equal the
        // duration itself, here 4 hours.
        var endResult = new TimeSpan(new DateTime().AddHours(max).Ticks);

        FillingTime.Set(FormatHelper.GetDateTimeString(endResult,
            DateFormatModes.Short, false, true, false, false));
        }

		#endregion REGION :: AUXILIARY PUBLIC METHODS
	}

    #endregion REGION :: PUBLIC CLASSES
}
