/*
 * Timed normalization events share this base. Process clamps the event time, runs a pre hook,
 * advances resources from the caller's time to the event time, then runs a post hook that
 * subclasses use for the event's own effect. The static helpers compute hourly sector rates from
 * buildings, boosts, absence degradation, local-storage split and storage limits. They also
 * compute troop upkeep with consumption bonuses, the hours until money runs out, local-storage
 * accrual, and the clipping of resources to limits, which corrects the mined totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Artifacts;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Normalization
{
    public abstract class NEventBase : INEvent
    {
        /// <summary>
        /// GetCurrentMethod here is the static initializer, so the logger is named after
        /// NEventBase.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DateTime Time { get; private set; }

        /// <summary>
        /// The clamp must run before NormalizeResources so the interval is never negative;
        /// PostProcess runs after resources reach Time, so its effects apply only from that moment.
        /// </summary>
        public void Process(UserEditContext user, DateTime fromTime)
        {
            NormalizeTime(user, fromTime);
            PreProcess(user, fromTime);
            NormalizeResources(user, fromTime, Time);
            PostProcess(user, fromTime);
        }

        protected abstract void NormalizeResources(UserEditContext user, DateTime fromTime, DateTime toTime);

        protected NEventBase(DateTime time)
        {
            Time = time;
        }

        protected virtual void PreProcess(UserEditContext user, DateTime fromTime) { }
        protected virtual void PostProcess(UserEditContext user, DateTime fromTime) { }

        /// <summary>
        /// An event older than the user's normalization point is logged with its JSON and moved to
        /// fromTime, giving a zero-length interval instead of rewinding resources.
        /// </summary>
        protected void NormalizeTime(UserEditContext user, DateTime fromTime)
        {
            if (fromTime > Time)
            {
                Log.WarnFormat(
                    "Normalization event is processed with time less than current user's normalization time:\r\n{0} < {1}\r\n\t{2}'\r\n\t{3} {4}",
                    Time, fromTime, user.Id, GetType().Name, this.ToJsonStr());
                Time = fromTime;
            }
        }

        /// <summary>
        /// Two passes over active buildings. The first sums mining accelerations, skipping broken
        /// buildings, and storage limits. The second accelerates each building's rate, applies the
        /// consumption factor or degradation, and fills MiningPerHour, RealPerHour and
        /// RealPerHourWithoutStorage. LocalStorageBuildings is created only when
        /// excludeLocalStorage is true and stays null otherwise.
        /// </summary>
        public static SectorResources CalculateSectorResources(UserReadContext user, DateTime time, bool excludeLocalStorage = false)
        {
            SectorResources resources = new SectorResources();
            var boost = GetAdditionalAcceleration(user);
            var degradationKoeff = GetMiningDegradationKoeff(user, time);
            var artifactConsumptionBonus = (user.ArtifactData==null)? 1 : 1-user.ArtifactData.GetResourcesConsumptionBonus()/100;

            var consumption = new Resources();
            // Materialised once so both passes use the same buildings and level info.
            var qq = user.Sector.GetActiveBuildings().Select(
                    activeBuilding =>
                        new
                        {
                            Building = activeBuilding,
                            Info = activeBuilding.Type.BuildingInfo.GetLevelInfo(activeBuilding.Level)
                        }).ToArray();
            resources.Limit = new Resources();
            resources.MiningPerHour = new Resources();
            if (excludeLocalStorage)
                resources.LocalStorageBuildings = new List<LocalStorageBuilding>();

                // Пассивные приросты для склада, шахт и т.д.
            var miningAccelerator = new Resources(1, 1, 1, 1, 0, 0);
            foreach (var activeBuilding in qq)
            {
                if (activeBuilding.Building.BuildingInfo != null &&
                    activeBuilding.Building.BuildingInfo.Broken) continue;
                var add = activeBuilding.Info.MiningAcceleration;
                if (add != null) miningAccelerator.Add(add);
                var sl = activeBuilding.Info.StorageLimit;
                if (sl != null) resources.Limit.Add(sl);
            }
            if (boost == null) boost = new Resources();
            // Each boost fraction is offset by 1: a Titanite boost of 0.2 becomes a factor of 1.2.
            var boostAdd = Resources.FromTUM(1+boost.Titanite, 1+boost.Uranium, 1+boost.Money);
            miningAccelerator.Accelerate(boostAdd);
            
            // Суммируем прибыль по всем зданиям
            resources.RealPerHour = new Resources();
            resources.RealPerHourWithoutStorage = new Resources();
            foreach (var activeBuilding in qq)
            {
                var r = activeBuilding.Info.Resources;
                
                if (r != null)
                {
                    r = r.Clone();
                    var acc = Resources.Accelerate(r, miningAccelerator);
                    consumption.Add(GetConsumptionParts(r));
                    // Consuming buildings get the artifact factor on money; producing buildings
                    // have uranium and titanite cut by absence degradation.
                    if (acc.IsNegative())
                        acc.Money *= artifactConsumptionBonus; // consumption uses artifacts bonus
                    else
                    {
                        acc.Uranium *= degradationKoeff;
                        acc.Titanite *= degradationKoeff;
                    }
                    // Only positive components count as mining, and RealPerHourWithoutStorage gets
                    // the full rate before any local-storage split.
                    var shares = GetMiningParts(acc);
                    resources.RealPerHourWithoutStorage.Add(acc);
                    // With factor 0.3 and a share of 100 per hour, 30 per hour goes to the
                    // building's local storage, and the sector's real rate is capped at the
                    // remaining 70.
                    if (excludeLocalStorage && activeBuilding.Info.LocalStorageLimit != null)
                    {
                        resources.LocalStorageBuildings.Add(
                            new LocalStorageBuilding(
                                activeBuilding.Building,
                                Resources.Scale(shares, AppModel.Settings.Features.LocalStorage.LocalStorageFactor),
                                activeBuilding.Info.LocalStorageLimit));
                        shares.Scale(1-AppModel.Settings.Features.LocalStorage.LocalStorageFactor);
                        acc.ThresholdMax(shares);
                    }
                    resources.MiningPerHour.Add(shares);
                    resources.RealPerHour.Add(acc);
                }
            }
            // мин добыча с учетом пенальти
            if (degradationKoeff < 1)
            {
                // Degraded mining below the minimum is raised to it only when the undegraded rate
                // reaches it. With minimum 100 and factor 0.5, 80 becomes 100 (160 ≥ 100) and the
                // real rate gains 20, while 40 stays 40.
                long minMining = StaticData.Current.MinDegradationMiningValue;
                long maxMining = StaticData.Current.MaxDegradationMiningValue;
                // minimum fixup
                if (resources.MiningPerHour.Uranium < minMining && resources.MiningPerHour.Uranium/degradationKoeff >= minMining )
                {
                    var add = minMining - resources.MiningPerHour.Uranium;
                    resources.MiningPerHour.Uranium = minMining;
                    resources.RealPerHour.Uranium += add;
                }
                if (resources.MiningPerHour.Titanite < minMining && resources.MiningPerHour.Titanite/degradationKoeff >= minMining)
                {
                    var add = minMining - resources.MiningPerHour.Titanite;
                    resources.MiningPerHour.Titanite = minMining;
                    resources.RealPerHour.Titanite += add;
                }
                // The cap applies only at factor 0.25, five or more days absent, and the excess
                // leaves both the mining and the real rate.
                if (Math.Abs(degradationKoeff - 0.25) < double.Epsilon)
                {   // maximum fixup
                    // for Uranium first
                    if (resources.MiningPerHour.Uranium > maxMining)
                    {
                        var add = resources.MiningPerHour.Uranium - maxMining;
                        resources.MiningPerHour.Uranium = maxMining;
                        resources.RealPerHour.Uranium -= add;
                    }
                    // for Titanite
                    if (resources.MiningPerHour.Titanite > maxMining)
                    {
                        var add = resources.MiningPerHour.Titanite - maxMining;
                        resources.MiningPerHour.Titanite = maxMining;
                        resources.RealPerHour.Titanite -= add;
                    }
                }
            }
            // Stage 0 for limits is finished
            if (Math.Abs(resources.Limit.Uranium) <= double.Epsilon)
                resources.Limit.Uranium = 1000;
            if (Math.Abs(resources.Limit.Titanite) <= double.Epsilon)
                resources.Limit.Titanite = 1000;
            if (Math.Abs(resources.Limit.Money) <= double.Epsilon)
                resources.Limit.Money = 1000;
            if (Math.Abs(resources.Limit.Biochips) <= double.Epsilon)
                resources.Limit.Biochips = 1000;

            // Limits still zero were set to 1000 above, and each of the four then gains the flat
            // AdditionalStorage: a zero Titanite limit with 500 extra ends at 1500.
            var additionalStorage = StaticData.Current.AdditionalStorage;
            resources.Limit.Uranium += additionalStorage;
            resources.Limit.Titanite += additionalStorage;
            resources.Limit.Money += additionalStorage;
            resources.Limit.Biochips += additionalStorage;

            resources.Limit.GoldMoney = Double.MaxValue;
            resources.Limit.BlackCrystals = Double.MaxValue;
            return resources;
        }

        private static Resources GetConsumptionParts(Resources r)
        {
            return new Resources(0, (r.Money < 0 ? r.Money : 0),
                (r.Uranium < 0 ? r.Uranium : 0),
                (r.Titanite < 0 ? r.Titanite : 0), 0, 0);
        }

        private static Resources GetMiningParts(Resources r)
        {
            return new Resources(0, (r.Money > 0 ? r.Money : 0), (r.Uranium > 0 ? r.Uranium : 0),
                (r.Titanite > 0 ? r.Titanite : 0), 0, 0);
        }

        /// <summary>
        /// Counts calendar days between the sign-in date and the target date, ignoring time of day.
        /// Up to 2 gives 1, 3 gives 0.75, 4 gives 0.5, and 5 or more gives 0.25; a target before
        /// sign-in also gives 1.
        /// </summary>
        private static double GetMiningDegradationKoeff(UserReadContext user, DateTime dateTime)
        {
            var daysForNormalize = (int)(dateTime.Date - user.Stats.LastSignInTime.Date).TotalDays;
            if (daysForNormalize <= 2) return 1;
            if (daysForNormalize == 3) return 0.75;
            if (daysForNormalize == 4) return 0.5;
            return 0.25;
        }
        /// <summary>
        /// Sums home troops and unit troops into a new Troops object, skipping units without a
        /// troop payload or pending return. The user's own units count in full; other units count
        /// only the support troops belonging to this user.
        /// </summary>
        public static Resources CalculateTroopsResources(UserReadContext user)
        {
            var troops = new Troops.Troops();
            troops.AddTroops(user.Troops.Get());
            foreach (var unit in user.Units.Get())
            {
                if (unit.TroopsPayload == null||
                    unit.StatePendingDepartureBack != null) continue;

                if (unit.OwnerUserId == user.Id)
                {
                    troops.AddTroops(unit.TroopsPayload.Troops);
                }
                else
                {
                    var ops = unit.TroopsPayload.GetSupportTroops(user.Id);
                    if (ops != null)
                        troops.AddTroops(ops.Troops);
                }
            }
            return CalculateTroopsResources(user, troops);
        }
        /// <summary>
        /// The upkeep is zeroed unless IsNegative is true or money is negative.
        /// </summary>
        public static Resources CalculateTroopsResources(UserReadContext user, Troops.Troops troops)
        {
            Resources r = CalculatePureTroopsConsumption(troops);

            if (!(r.IsNegative() || r.Money < 0))
                r = new Resources();
            else
            {
                double bonus = 0;
                if (user.ArtifactData != null)
                    bonus = user.ArtifactData.GetResourcesConsumptionBonus();
                if (user.Skills.HasSkillData)
                    bonus += user.Experience.GetResourcesConsumptionBonus();
                ConstructionData userConstructionData = user.ConstructionData;
                // With boosts enabled, the artifact-plus-experience bonus, the construction bonus
                // and any active boost are applied one after another; otherwise the first two are
                // summed and applied once. Bonuses 10 and 20 give 0.9 × 0.8 = 0.72 in the first
                // mode and 0.7 in the second.
                if (AppModel.Settings.Features.ConsumptionBoostsEnabled)
                {
                    r.Scale(1 - (bonus)/100);
                    r.Scale(1 - (userConstructionData.ConsumptionBonusPercent/100));
                    ResourceConsumptionBonusBoost resourceConsumptionBonusBoost = userConstructionData.GetActiveConsumptionBonusBoost();
                    if (resourceConsumptionBonusBoost != null)
                        r.Scale(1 - resourceConsumptionBonusBoost.BoostPercentage/100);
                }
                else
                {
                    bonus += userConstructionData.ConsumptionBonusPercent;
                    r.Scale(1 - (bonus)/100);
                }
            }
            return r;
        }
        public static Resources CalculatePureTroopsConsumption(Troops.Troops troops)
        {
            return CalculatePureTroopsConsumption(troops.CountByType);
        }

        /// <summary>
        /// Level-1 Resources times count per type; types without Resources add nothing, and an
        /// empty dictionary gives zero.
        /// </summary>
        public static Resources CalculatePureTroopsConsumption(Dictionary<int, long> troops)
        {
            var r = new Resources();
            foreach (var kv in troops)
            {
                var sot = StaticData.GetObjectType(kv.Key);
                var count = kv.Value;
                var troopsInfoResources = sot.TroopsInfo.GetLevelInfo(1).Resources;
                if (troopsInfoResources != null)
                    r.Add(Resources.Scale(troopsInfoResources, count));
            }
            return r;
        }

        /// <summary>
        /// Artifact and VIP bonuses are percentages scaled by 0.01, so 15 becomes 0.15, and added
        /// to the construction boost; VIP counts only with data and an active state.
        /// </summary>
        private static Resources GetAdditionalAcceleration(UserReadContext user)
        {
            var constructionBoost = user.ConstructionData.GetResourceMiningBoost();
            if (user.ArtifactData != null)
            {
                var artifactBoost = user.ArtifactData.GetResourceMiningBonus();
                artifactBoost.Scale(0.01);
                constructionBoost = constructionBoost.Add(artifactBoost);
            }
            if (user.Vip.HasData&&user.Vip.ActiveState!=null)
            {
                var vipBoost = user.Vip.GetResourcesMiningBonus();
                vipBoost.Scale(0.01);
                constructionBoost = constructionBoost.Add(vipBoost);
            }
            return constructionBoost;
        }

        /// <summary>
        /// Clamps the user's resources to the sector limits and each local storage to between zero
        /// and its building limit. Whatever a clamp removed from Money, Uranium or Titanite is
        /// subtracted from the mined totals, so statistics count only what was kept.
        /// </summary>
        protected static void ApplyThreshold(ResourceWrapper resources, SectorResources sectorResources, Resources minedResources)
        {
            var beforeThreshold = resources.Threshold(sectorResources.Limit);
            // Only a drop in capacity means something was cut off; the excess over Raw after the
            // clamp is the lost amount.
            if (beforeThreshold.Capacity() > resources.Raw.Capacity())
            {
                beforeThreshold.Substract(resources.Raw);
                if (beforeThreshold.Money > 0)
                    minedResources.Money -= beforeThreshold.Money;
                if (beforeThreshold.Uranium > 0)
                    minedResources.Uranium -= beforeThreshold.Uranium;
                if (beforeThreshold.Titanite > 0)
                    minedResources.Titanite -= beforeThreshold.Titanite;
            }

            if (AppModel.Settings.Features.LocalStorage.Enabled)
            {
                foreach (LocalStorageBuilding b in sectorResources.LocalStorageBuildings)
                {
                    var localStorage = b.Building.BuildingInfo.LocalStorage;
                    // The clone holds the pre-clamp amounts for the comparison.
                    var local = localStorage.Clone();
                    localStorage.Threshold(Resources.Zero, b.Limit);
                    if (local.Capacity() > localStorage.Capacity())
                    {
                        local.Substract(localStorage);
                        if (local.Money > 0)
                            minedResources.Money -= local.Money;
                        if (local.Uranium > 0)
                            minedResources.Uranium -= local.Uranium;
                        if (local.Titanite > 0)
                            minedResources.Titanite -= local.Titanite;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when money is zero or negative and MaxValue when the money rate is
        /// non-negative; otherwise balance over burn rate, so 100 money at -25 per hour gives 4.
        /// </summary>
        protected static double CalculateZeroHour(ResourceWrapper resources, SectorResources sectorResources)
        {
            double zeroHour = 0;
            if (resources.Raw.Money > 0)
                zeroHour = sectorResources.RealPerHour.Money >= 0 ? Double.MaxValue : (resources.Raw.Money)/(-sectorResources.RealPerHour.Money);
            return zeroHour;
        }

        /// <summary>
        /// Each building with a limit accrues its own per-hour share times hours into its
        /// LocalStorage, created on first use, and into the mined totals: 30 per hour over 2 hours
        /// adds 60.
        /// </summary>
        protected static void UpdateLocalStorages(SectorResources sectorResources, double hours, Resources minedResources)
        {
            if (!AppModel.Settings.Features.LocalStorage.Enabled)
                return;
            foreach (LocalStorageBuilding b in sectorResources.LocalStorageBuildings)
            {
                if (b.Limit == null)
                    continue;
                var addition = Resources.Scale(b.MiningPerHour, hours);
                BuildingObjInfo binfo = b.Building.BuildingInfo;
                if (binfo.LocalStorage == null)
                    binfo.LocalStorage = new Resources();
                binfo.LocalStorage.Add(addition);
                minedResources.Add(addition);
            }
        }

    }
}
