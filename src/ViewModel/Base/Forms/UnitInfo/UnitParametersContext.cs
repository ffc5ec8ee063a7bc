/*
 * Fills a unit-info panel's bindable properties with one troop type's combat and non-combat
 * figures, both as text and as bar fill values. Set is the only public entry point: it records
 * owner, source and training time, resolves a building level record when none is passed, then
 * calls GetUnitParams, SetUnitInfo and SetAllProgresses in that order. GetUnitParams caches the
 * raw figures in private fields, and the two later steps read those fields, so they must run after
 * it. Strategist troops show a base-to-boosted range, ordinary troops show the full value with its
 * base and bonus, robots show only attack and defence, and foreign troops hide bonuses behind
 * "??".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.UnitInfo
{
    public class UnitParametersContext : SimpleContext
    {
        /// <summary>
        /// Raw figures cached by GetUnitParams on each Set call; the text builders and the progress
        /// bars read these instead of asking the troops wrapper again.
        /// </summary>
        private double _recon;
        private double _attack;
        private double _infantryDef;
        private double _armouredDef;
        private double _artilleryDef;
        private double _aerospaceDef;
        private double _speed;
        private double _capacity;
        private Resources _consumption;
        private BuildingLevelInfo _buildingLevelInfo;
        /// <summary>
        /// Written first in Set; Foreigh owners get "??" or base-only text in the string builders,
        /// Mine owners get the full breakdown.
        /// </summary>
        private TroopsOwnerType _troopsOwnerType;
        private UnitInfoContext.UnitSource _source;
        private SceneObjectType _type;
        private SceneObjectType _mutantType;

        /// <summary>
        /// Reference maxima for the progress bars: an input equal to its maximum makes
        /// GetProgressValue return exactly 1, and larger inputs go past 1. MaxTrainingTimeProgress
        /// is used as a plain linear divisor instead.
        /// </summary>
        private const double MaxAttackProgress = 2000;
        private const double MaxDefenceProgress = 1000;
        private const double MaxUnitCapacityProgress = 1800;
        private const double MaxUnitMaintenanceProgress = 12;
        private const double MaxUnitSpeedProgress = 300;
        private const double MaxTrainingTimeProgress = 13000;

        /// <summary>
        /// Filled only for troops with SupportParameters, with one item per supported troop type
        /// carrying that type's bonus.
        /// </summary>
        public readonly Collection<RelatedObjItemContext> StrategistGroup =
            new Collection<RelatedObjItemContext>();
        /// <summary>
        /// These flags are written only by SetUnitInfo, and its robot branch writes only IsRobot
        /// among them, so the others keep the values from any earlier Set call.
        /// </summary>
        public readonly BoolProperty ShowAttack = new BoolProperty();
        public readonly BoolProperty SimpleAttackVisibility = new BoolProperty();
        public readonly BoolProperty ShowStrategist = new BoolProperty();
        public readonly IntProperty ReconAttackerBar = new IntProperty();
        public readonly IntProperty UnitBattleType = new IntProperty();
        public readonly BoolProperty IsRobot = new BoolProperty();
        public readonly BoolProperty ShowTrainingTime = new BoolProperty();

        /// <summary>
        /// Bar fill values written by SetAllProgresses.
        /// </summary>
        public readonly DoubleProperty AttackProgress = new DoubleProperty();
        public readonly DoubleProperty ReconProgress = new DoubleProperty();
        public readonly DoubleProperty DefInfProgress = new DoubleProperty();
        public readonly DoubleProperty DefArmProgress = new DoubleProperty();
        public readonly DoubleProperty DefArtProgress = new DoubleProperty();
        public readonly DoubleProperty DefAirProgress = new DoubleProperty();
        public readonly DoubleProperty SpeedProgress = new DoubleProperty();
        public readonly DoubleProperty CapacityProgress = new DoubleProperty();
        public readonly DoubleProperty ConsumptionProgress = new DoubleProperty();
        public readonly DoubleProperty TrainingTimeProgress = new DoubleProperty();

        /// <summary>
        /// Display strings; for Recon-kind troops, Attack carries recon power instead of attack
        /// power.
        /// </summary>
        public readonly StringProperty Attack = new StringProperty();
        public readonly StringProperty DefFromInfantry = new StringProperty();
        public readonly StringProperty DefFromArmored = new StringProperty();
        public readonly StringProperty DefFromArtillery = new StringProperty();
        public readonly StringProperty DefFromAir = new StringProperty();
        public readonly StringProperty StrategistUnitsCapacity = new StringProperty();
        public readonly StringProperty Speed = new StringProperty();
        public readonly StringProperty Capacity = new StringProperty();
        public readonly StringProperty Consumption = new StringProperty();
        public readonly StringProperty TrainingTime = new StringProperty();
        public readonly StringProperty StrategistMaxBonus = new StringProperty();

        /// <summary>
        /// buildingLevelInfo is optional; when it is null, the level is looked up from static data
        /// below. Each call overwrites the cached fields, so one instance can be reused across
        /// troop types.
        /// </summary>
        public void Set(UserReadContext user, SceneObjectType currentTroopType, long unitTrainingTime,
                        UnitInfoContext.UnitSource source, TroopsOwnerType troopsOwnerType, BuildingLevelInfo buildingLevelInfo = null)
        {
            _mutantType = null;
            _troopsOwnerType = troopsOwnerType;
            _source = source;
            // Stored before the parameter steps because SetUnitNonBattleParameters and
            // SetAllProgresses read UnitTrainingTime.
            UnitTrainingTime = unitTrainingTime;

            // дополнительная инфа о здании, поддерживающем данный тип войск
            List<int> currentBuildingTypes;
            // The lookup runs only when the caller passed no level info and static data lists
            // buildings for this troop type; only the first listed building type is used.
            if (StaticData.Current.TroopsTypeIdToBuildingTypeIds.TryGetValue(currentTroopType.Id,
                                                                             out currentBuildingTypes) &&
                buildingLevelInfo == null)
            {
                SceneObjectType currentBuildingType = StaticData.GetObjectType(currentBuildingTypes[0]);
                if (currentBuildingType != null)
                {
                    // FindIndex gives the zero-based index of the first level record naming this
                    // troop type, and +1 turns it into a level number: a match at index 2 gives
                    // level 3. With no match FindIndex returns -1, so the level becomes 0.
                    int level = Array.FindIndex(currentBuildingType.BuildingInfo.LevelInfos,
                                                l => l.TroopsTypeId == currentTroopType.Id && l.TroopsTypeId.HasValue) + 1;
                    buildingLevelInfo = currentBuildingType.BuildingInfo.GetLevelInfo(level);
                }
            }
            // This record decides isDefBuilding in SetUnitInfo: when it has DefenceBonusPoints,
            // they replace the unit's own defence figures in most branches.
            _buildingLevelInfo = buildingLevelInfo;

            // When the helper returns a type, _type takes that returned type and _mutantType keeps
            // the one passed in; otherwise _mutantType stays null and _type is the passed type.
            // Either way, troopType below ends up as currentTroopType, while _type is what the
            // training-time check reads.
            SceneObjectType mutantType = TroopsHelper.GetRegularTroopIfCurrentMuntant(currentTroopType);
            _type = mutantType ?? currentTroopType;
            _mutantType = mutantType == null ? null : currentTroopType;
            SceneObjectType troopType = _mutantType ?? _type;

            // Order matters: GetUnitParams fills the cached fields that SetUnitInfo and
            // SetAllProgresses both read.
            GetUnitParams(user, troopType);
            SetUnitInfo(user, troopType);
            SetAllProgresses(troopType);
        }

        /// <summary>
        /// The value given to Set; it drives the TrainingTime text and, divided by
        /// MaxTrainingTimeProgress, its bar.
        /// </summary>
        public long UnitTrainingTime { get; private set; }

        public long GetUnitTrainigTime()
        {
            return UnitTrainingTime;
        }

        private void SetUnitInfo(UserReadContext user, SceneObjectType troopsType)
        {
            // True only when the resolved building level record has a defence bonus; attacking
            // strategists still call SetUnitDefence directly and so ignore it.
            bool isDefBuilding = _buildingLevelInfo != null && _buildingLevelInfo.DefenceBonusPoints.HasValue;

            // This reads TroopsInfo before the branch below, so TroopsInfo must be non-null even
            // on the robot path.
            UnitBattleType.Set((int)troopsType.TroopsInfo.KindId);
            // Non-building, non-robot troops that have TroopsInfo take the full path; every other
            // type goes to the robot branch, which sets only a zero attack and the defence values.
            if (troopsType.BuildingInfo == null && troopsType.TroopsInfo != null &&
                troopsType.TroopsInfo.GroupId != TroopsGroupId.Robots)
            {
                IsRobot.Set(false);
                ShowAttack.Set(troopsType.TroopsInfo.KindId != TroopsKindId.Recon);
                ReconAttackerBar.Set(troopsType.TroopsInfo.KindId == TroopsKindId.Recon ? 1 : 0);
                // The cast truncates toward zero, so 123.7 becomes 123 and anything below 1
                // becomes 0, which later sends ordinary troops to the recon string.
                double unitAttackBase = (int)_attack;
                if (troopsType.TroopsInfo.SupportParameters != null)
                {
                    // доран

                    ShowStrategist.Set(true);
                    StrategistUnitsCapacity.Set(string.Format("{0} {1}",
                        troopsType.TroopsInfo.SupportParameters.Capacity,
                        Localizer.Instance.Localize("forms-unitInfo-strategistBonusMeasures")));

                    // Builds one related-item context per strategy support type, each carrying the
                    // bonus this troop grants to that type.
                    StrategistGroup.Set(user.Troops.GetStrategySupportTypes(troopsType).Select(
                                j =>
                                {
                                    var ctx = new RelatedObjItemContext();
                                    ctx.Set(j,
                                            user.Troops.GetStrategySupportBonus(troopsType,
                                                                                (TroopsTypeId)j.Id));
                                    return ctx;
                                }));
                    // Plain attack text is shown only for defensive strategists; attacking and
                    // recon strategists show a range instead.
                    SimpleAttackVisibility.Set(troopsType.TroopsInfo.KindId == TroopsKindId.Defensive);

                    // Kinds not listed here set neither Attack nor the defence strings on this
                    // path.
                    switch (troopsType.TroopsInfo.KindId)
                    {
                        // доран + атака
                        case TroopsKindId.Attacking:
                            // Example: base attack 100 and MaxAttack 50 give the range 100 to 150.
                            double unitAttackFull = troopsType.TroopsInfo.SupportParameters.MaxAttack;
                            Attack.SetLocalizedValue("forms-unitInfo-strategistParameterValue", unitAttackBase,
                                                     unitAttackBase + unitAttackFull);
                            StrategistMaxBonus.Set(string.Format("+{0} {1}",
                                troopsType.TroopsInfo.SupportParameters.MaxAttack,
                                Localizer.Instance.Localize("forms-unitInfo-strategistBonusAttackType")));
                            SetUnitDefence(user, troopsType);
                            break;
                        // Defensive strategists show their own attack as a plain number, and each
                        // defence group as a range from the unit's defence up to that plus
                        // MaxDefence.
                        case TroopsKindId.Defensive:
                            double unitDefBase = troopsType.TroopsInfo.SupportParameters.MaxDefence;
                            Attack.Set(unitAttackBase);
                            if (isDefBuilding)
                                SetBuildingDefence();
                            else
                            {
                                // Example: infantry defence 40 and MaxDefence 25 give the range 40
                                // to 65 through SetDefValue.
                                SetDefValue(DefFromInfantry, GetDefValue(TroopsGroupId.Infantry), unitDefBase);
                                SetDefValue(DefFromArmored, GetDefValue(TroopsGroupId.Armoured), unitDefBase);
                                SetDefValue(DefFromArtillery, GetDefValue(TroopsGroupId.Artillery), unitDefBase);
                                SetDefValue(DefFromAir, GetDefValue(TroopsGroupId.Aerospace), unitDefBase);
                                StrategistMaxBonus.SetWithFormat("+{0} {1}",
                                    unitDefBase,
                                    Localizer.Instance.Localize("forms-unitInfo-strategistBonusDefenseType"));
                            }
                            break;
                        case TroopsKindId.Recon:
                            // The first value is the cached recon power and the second adds
                            // MaxIntelligence: recon 30 and MaxIntelligence 20 show 30 to 50.
                            double unitReconFull = _recon;
                            double unitReconBase = unitReconFull + troopsType.TroopsInfo.SupportParameters.MaxIntelligence;
                            Attack.SetLocalizedValue("forms-unitInfo-strategistParameterValue", unitReconFull,
                                                     unitReconBase);
                            StrategistMaxBonus.Set(string.Format("+{0} {1}",
                                troopsType.TroopsInfo.SupportParameters.MaxIntelligence,
                                Localizer.Instance.Localize("forms-unitInfo-strategistBonusReconType")));
                            SetDefence(user, isDefBuilding, troopsType);
                            break;
                    }
                }
                else
                {
                    // обычные войска
                    ShowStrategist.Set(false);
                    SimpleAttackVisibility.Set(true);
                    // A zero truncated attack picks the recon string, so pure recon units show
                    // their recon power in the Attack slot.
                    Attack.Set(!unitAttackBase.Equals(0)
                        ? TroopsHelper.GetAttackString(user, troopsType, _troopsOwnerType, false)
                        : TroopsHelper.GetReconString(user, troopsType, _troopsOwnerType));
                    SetDefence(user, isDefBuilding, troopsType);
                }
                // Training time is shown only when the panel was opened from training, the troops
                // are the user's own, and _type is in the regular category.
                ShowTrainingTime.Set(_source == UnitInfoContext.UnitSource.Training &&
                                     _troopsOwnerType == TroopsOwnerType.Mine &&
                                     TroopsItemHelper.GetTroopType(_type.Id) == TroopCategory.Regular);
                // Speed, capacity, consumption and training-time text is built only on this path;
                // the robot branch leaves those strings as they were.
                SetUnitNonBattleParameters(user, troopsType);
            }
            else
            {
                // роботы
                IsRobot.Set(true);
                // Robots get a zero attack and no strategist, speed or training data.
                Attack.Set(0);
                SetDefence(user, isDefBuilding, troopsType);
            }
        }

        /// <summary>
        /// Caches the full figures from the user's troops wrapper; the text builders later compare
        /// them with the wrapper's Pure variants and show the difference as a bonus.
        /// </summary>
        private void GetUnitParams(UserReadContext user, SceneObjectType troopType)
        {
            TroopsWrapperReadOnly wrapper = user.Troops;
            _attack = wrapper.GetAttackPower(user, troopType);
            _recon = wrapper.GetReconPower(troopType);
            _infantryDef = wrapper.GetDefenderPowerForGroup(troopType, TroopsGroupId.Infantry);
            _armouredDef = wrapper.GetDefenderPowerForGroup(troopType, TroopsGroupId.Armoured);
            _artilleryDef = wrapper.GetDefenderPowerForGroup(troopType, TroopsGroupId.Artillery);
            _aerospaceDef = wrapper.GetDefenderPowerForGroup(troopType, TroopsGroupId.Aerospace);
            _speed = wrapper.GetSpeed(troopType, false);
            _capacity = wrapper.GetResourcesCapacity(troopType);
            // Consumption is computed for a stack of exactly one unit, so _consumption holds the
            // per-unit cost that the consumption text and bar use.
            var troops = new Troops(troopType.Id, 1);
            _consumption = NEventBase.CalculateTroopsResources(user, troops);
        }

        //отобразить значение бонуса защиты
        private void SetDefence(UserReadContext user, bool isDefBuilding, SceneObjectType troopType)
        {
            // With a building record that has a defence bonus, the building's bonus points replace
            // the unit's per-group defence.
            if (isDefBuilding)
                SetBuildingDefence();
            else
                SetUnitDefence(user, troopType);
        }

        /// <summary>
        /// Writes a localized range from currValue to currValue plus maxValue; only defensive
        /// strategists use it.
        /// </summary>
        private void SetDefValue(StringProperty property, double currValue, double maxValue)
        {
            property.SetLocalizedValue("forms-unitInfo-strategistParameterValue",
                                       currValue, currValue + maxValue);
        }

        private void SetUnitNonBattleParameters(UserReadContext user, SceneObjectType troopType)
        {
            Speed.Set(GetSpeedString(user, troopType));
            Capacity.Set(GetCapacityString(user, troopType));
            Consumption.Set(GetConsumptionString(user, troopType));
            // The training-time text comes from the helper, using the time given to Set.
            TrainingTime.Set(TroopsHelper.GetTrainingTimeString(user, troopType.Id, UnitTrainingTime, _troopsOwnerType));
        }

        private void SetBuildingDefence()
        {
            // The guard repeats the isDefBuilding test, so the method does nothing when there is
            // no record or no bonus.
            if (_buildingLevelInfo == null || !_buildingLevelInfo.DefenceBonusPoints.HasValue)
                return;
            // The same invariant-culture string goes into all four groups.
            string value = _buildingLevelInfo.DefenceBonusPoints.Value.ToString(CultureInfo.InvariantCulture);
            DefFromInfantry.Set(value);
            DefFromArmored.Set(value);
            DefFromArtillery.Set(value);
            DefFromAir.Set(value);
        }

        /// <summary>
        /// Each group compares the cached full defence with the pure defence through
        /// GetParamterString.
        /// </summary>
        private void SetUnitDefence(UserReadContext user, SceneObjectType troopType)
        {
            DefFromInfantry.Set(GeExtendedDefenceValue(user, troopType, TroopsGroupId.Infantry));
            DefFromArmored.Set(GeExtendedDefenceValue(user, troopType, TroopsGroupId.Armoured));
            DefFromArtillery.Set(GeExtendedDefenceValue(user, troopType, TroopsGroupId.Artillery));
            DefFromAir.Set(GeExtendedDefenceValue(user, troopType, TroopsGroupId.Aerospace));
        }

        private string GeExtendedDefenceValue(UserReadContext user, SceneObjectType troopType,
                                              TroopsGroupId groupId)
        {
            // The base comes straight from the wrapper's pure figure, and the full value comes
            // from the cache, already rounded to two places by GetDefValue. Example: full 55 and
            // base 50 on own troops give "55 (50 + 5)".
            double unitdefBase = user.Troops.GetPureDefenderPowerForGroup(troopType, groupId);
            double unitDefFull = GetDefValue(groupId);
            return
                GetParamterString(Math.Round(unitDefFull, 2), Math.Round(unitdefBase, 2), false);
        }

        /// <summary>
        /// Both ids of each group pair, such as Infantry and Infantry2, map to the same cached
        /// field; any other id yields 0.
        /// </summary>
        private double GetDefValue(TroopsGroupId groupId)
        {
            double value = 0;
            switch (groupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    value = _infantryDef;
                    break;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    value = _artilleryDef;
                    break;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    value = _armouredDef;
                    break;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    value = _aerospaceDef;
                    break;
            }
            return Math.Round(value, 2);
        }

        private void SetAllProgresses(SceneObjectType troopType)
        {
            // Recon-kind troops fill the attack bar from recon power instead of attack power.
            double attackProgress = GetProgressValue(troopType.TroopsInfo.KindId == TroopsKindId.Recon ? _recon : _attack,
                                                     MaxAttackProgress);
            double infDefProgress = GetProgressValue(_infantryDef, MaxDefenceProgress);
            double armDefProgress = GetProgressValue(_armouredDef, MaxDefenceProgress);
            double artDefProgress = GetProgressValue(_artilleryDef, MaxDefenceProgress);
            double aeroDefProgress = GetProgressValue(_aerospaceDef, MaxDefenceProgress);
            double speedProgress = GetProgressValue(_speed, MaxUnitSpeedProgress);
            // The speed, capacity, consumption and training bars get 0.01 added when below 0.01,
            // so 0.005 becomes 0.015; the attack and defence bars get no such step.
            speedProgress = speedProgress < 0.01 ? (speedProgress + 0.01) : speedProgress;
            double capacityPorgress = GetProgressValue(_capacity, MaxUnitCapacityProgress);
            capacityPorgress = capacityPorgress < 0.01 ? (capacityPorgress + 0.01) : capacityPorgress;
            // This uses the signed Money field, unlike the consumption text, which takes its
            // absolute value.
            double consumptionPorgress = GetProgressValue(_consumption.Money, MaxUnitMaintenanceProgress);
            consumptionPorgress = consumptionPorgress < 0.01 ? (consumptionPorgress + 0.01) : consumptionPorgress;
            // This bar is linear rather than blended: a training time of 6500 gives 6500 / 13000 =
            // 0.5.
            double trainingTimeProgress = (UnitTrainingTime) / MaxTrainingTimeProgress;
            trainingTimeProgress = trainingTimeProgress < 0.01 ? (trainingTimeProgress + 0.01) : trainingTimeProgress;
            SetProgresses(attackProgress, infDefProgress, armDefProgress, artDefProgress, aeroDefProgress, speedProgress,
                          capacityPorgress, consumptionPorgress, trainingTimeProgress);


        }

        private void SetProgresses(double attack, double infDef, double armDef, double artDef, double aeroDef, double speed,
                                   double capacity, double cost, double trainingTime)
        {
            AttackProgress.Set(attack);
            DefInfProgress.Set(infDef);
            DefArmProgress.Set(armDef);
            DefArtProgress.Set(artDef);
            DefAirProgress.Set(aeroDef);
            SpeedProgress.Set(speed);
            CapacityProgress.Set(capacity);
            ConsumptionProgress.Set(cost);
            TrainingTimeProgress.Set(trainingTime);
        }

        /// <summary>
        /// Blends an 80% linear share with a 20% logarithmic share. Example with max 2000: input
        /// 200 gives 0.1*0.8 + (2.301/3.301)*0.2 ≈ 0.08 + 0.139 = 0.219, and input 2000 gives
        /// exactly 1. Because Math.Log10(0) is negative infinity, an input of 0 gives negative
        /// infinity.
        /// </summary>
        private static double GetProgressValue(double initValue, double maxValue)
        {
            double maxMod = Math.Log10(maxValue);
            return (initValue / maxValue) * 0.8 + (Math.Log10(initValue) / maxMod * (1 - 0.8));
        }

        /// <summary>
        /// Own troops show the full capacity with the base plus a tech bonus when that bonus is
        /// positive, otherwise just the base. For example, base 100 and full 125 give "125 (100 +
        /// 25)". Foreign troops always show the base twice, with "??" as the bonus.
        /// </summary>
        private string GetCapacityString(UserReadContext user, SceneObjectType troopType)
        {
            double baseCapacity = Math.Round(user.Troops.GetPureResourcesCapacity(troopType), 2);
            double fullCapacity = Math.Round(_capacity, 2);
            if (_troopsOwnerType == TroopsOwnerType.Mine)
            {
                double techCpacity = Math.Round(fullCapacity - baseCapacity, 2);
                return techCpacity > 0
                           ? string.Format("{0} ({1} + {2})", fullCapacity, baseCapacity, techCpacity)
                           : baseCapacity.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                return string.Format("{0} ({1} + {2})", baseCapacity, baseCapacity, "??");
            }
        }

        private string GetSpeedString(UserReadContext user, SceneObjectType troopType)
        {
            var baseSpeed = Math.Round(user.Troops.GetPureSpeed(troopType), 2);
            // Foreign troops never show their full speed: fullSpeed falls back to the base, and
            // GetParamterString then prints "base + ??".
            double fullSpeed = _troopsOwnerType == TroopsOwnerType.Mine ? Math.Round(_speed, 2) : baseSpeed;
            return string.Format("{0} {1}", GetParamterString(fullSpeed, baseSpeed, false),
                                 Localizer.Instance.Localize("forms-unitInfo-speedKmHour"));
        }

        /// <summary>
        /// Own troops go through GetParamterString in reverse mode, so a lower full cost reads as a
        /// reduction: base 10 and full 8 give "8 (10 - 2)".
        /// </summary>
        private string GetConsumptionString(UserReadContext user, SceneObjectType troopType)
        {
            // Both values pass through Math.Abs, so the text never shows a negative amount; only
            // the full value is rounded.
            double baseConsumption = Math.Abs(user.Troops.GetPureConsumption(troopType).Money);
            double fullConsumption = Math.Round(Math.Abs(_consumption.Money), 2);
            return string.Format("{0} {1}",
                                 _troopsOwnerType == TroopsOwnerType.Mine
                                     ? GetParamterString(fullConsumption, baseConsumption, true)
                                     : baseConsumption.ToString(CultureInfo.InvariantCulture),
                                 Localizer.Instance.Localize("forms-unitInfo-meatPerHour"));
        }

        /// <summary>
        /// Formats a full value with its base and the difference. For foreign owners, robots show
        /// the full value and others show "base + ??". Otherwise, values closer than double.Epsilon
        /// print the base alone, and non-reverse mode gives, for full 12.5 and base 10, "12.5 (10 +
        /// 2.5)".
        /// </summary>
        private string GetParamterString(double fullValue, double baseValue, bool reverse)
        {
            if (_troopsOwnerType == TroopsOwnerType.Foreigh)
                return IsRobot.Value ? string.Format("{0}", fullValue) : string.Format("{0} + ??", baseValue);
            if (!reverse)
                return Math.Abs(fullValue - baseValue) > double.Epsilon
                           ? string.Format("{0} ({1} + {2})", fullValue, baseValue,
                                           Math.Round(fullValue - baseValue, 2))
                           : string.Format("{0}", baseValue);
            // Reverse mode subtracts the other way, so the printed difference is positive when the
            // full value is below the base. The doubles in these Format calls use the current
            // culture, unlike the invariant-culture single values in SetBuildingDefence and
            // GetCapacityString.
            return Math.Abs(baseValue - fullValue) > double.Epsilon
                       ? string.Format("{0} ({1} - {2})", fullValue, baseValue,
                                       Math.Round(baseValue - fullValue, 2))
                       : string.Format("{0}", baseValue);
        }
    }
}
