/*
 * Computes in-game prices for one user: construction and upgrade costs, instant-completion boosts,
 * troop training, experience, alliance upgrades, resurrection and black market goods. Most
 * instant-finish prices start from a remaining time, optionally lengthened by
 * RemoveDragonBonusIfNeed, and pass it to CalcSquare. CalcSquare reads a per-hour rate from a
 * curve of static hour and price points, multiplies it by the hours and clamps and rounds the
 * result in NormalizePrice. Remaining times are measured against AppModel.ServerTime.UtcNow, so
 * the same object yields a lower price as its deadline approaches. The user wrapper and
 * construction data passed to the constructor supply per-user state, such as buildings,
 * accelerations, effects and event discounts, and StaticData.Current supplies the shared tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop {
    public class ShopWrapperReadOnly {

        /// <summary>
        /// Construction data of the user, read for accelerations, per-order troop training ticks
        /// and the robot discount flag.
        /// </summary>
        protected ConstructionData ConstructionData;
        protected UserWrapper User;
        /// <summary>
        /// Per-troops-type resurrection cost in gold, read by GetResurrectionPrice; it is keyed by
        /// the int value of the regular troops type id.
        /// </summary>
        protected Dictionary<int, double> ResurrectionPrices;

        /// <summary>
        /// Both arguments are expected to describe the same user: the raw user supplies the
        /// construction data and the wrapper supplies sector, effects, troops and the rest.
        /// </summary>
        protected ShopWrapperReadOnly(Users.User user, UserWrapper wrapper) {

            User = wrapper;
            ConstructionData = UpdatableUtils.MustBeUpdatable(user.GameData.ConstructionData);

        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Five minutes plus 0.9 seconds; a remaining time at or below this is boosted for free,
        /// and longer times are priced only for the part beyond it.
        /// </summary>
        public static readonly TimeSpan FreeBoostMinutes = TimeSpan.FromMinutes(5) + TimeSpan.FromSeconds(0.9);

        /// <summary>
        /// Troop types whose instant training uses a fixed rate of 22 gold per hour instead of the
        /// static InstantTroopsOrderPricePerHour.
        /// </summary>
        private static readonly TroopsTypeId[] EarlyIncubatorUnits = new[] {

            TroopsTypeId.EarlyIncubatorUnit1,
            TroopsTypeId.EarlyIncubatorUnit1Gold,
            TroopsTypeId.EarlyIncubatorUnit2,
            TroopsTypeId.EarlyIncubatorUnit2Gold,
            TroopsTypeId.EarlyIncubatorUnit3,
            TroopsTypeId.EarlyIncubatorUnit3Gold,
            TroopsTypeId.EarlyIncubatorUnit4,
            TroopsTypeId.EarlyIncubatorUnit4Gold

        };

        /// <summary>
        /// Returns the fixed instant price of a building level, or null for non-buildings, levels
        /// without info or instant price, and levels with zero construction seconds.
        /// </summary>
        public Resources GetInstantPrice(SceneObjectType sot, int level) {

            if (!sot.IsBuilding) {
                return null;
            }

            SaleableTypeInfo st = sot.SaleableInfo;
            SaleableLevelInfo info = st.GetLevelInfo(level);
            if (info == null || info.InstantPrice == null) {
                return null;
            }

            long constructionTime = info.ConstructionSeconds;
            if (constructionTime == 0) {
                //upgrade cant be builded
                return null;
            }

            return info.InstantPrice.Clone();

        }

        /// <summary>
        /// With offers on, a RobotCenter under the discount flag, or a SiderisLab when the sector
        /// has none yet, costs a flat 5 gold, and no further rules apply. Otherwise the level price
        /// is returned, or null when the level has no info. Passing withOffers false always yields
        /// the listed price.
        /// </summary>
        public Resources GetPrice(SceneObjectType sot, int level, bool withOffers = true) {

            if (sot.BuildingInfo != null) {
                if (withOffers) {
                    if (sot.Id == BuildingTypeId.RobotCenter && ConstructionData.BuildRobotWithDiscount) {
                        return Resources.FromGoldMoney(5);
                    }
                    if (sot.Id == BuildingTypeId.SiderisLab &&
                        !User.Sector.HasAnyBuilding(sot.Id)) {
                        return Resources.FromGoldMoney(5);
                    }
                }
            }

            SaleableLevelInfo info = sot.SaleableInfo.GetLevelInfo(level);
            if (info == null) {
                return null;
            }

            Resources res = info.Price.Clone();
            // A second warehouse or bank, or a new one once the only existing one is at max level,
            // costs the level price scaled by BankAndWarehousePriceAndTimeCoef.
            if (sot.Id == BuildingTypeId.Warehouse || sot.Id == BuildingTypeId.Bank) {
                List<SceneObject> bankOrWarehouseList = User.Sector.GetBuildingsByType(sot.Id).ToList();
                if (bankOrWarehouseList.Count > 1 || (bankOrWarehouseList.Count == 1 && (bankOrWarehouseList[0].Level == bankOrWarehouseList[0].MaxLevel))) {
                    res.Scale(StaticData.Current.BankAndWarehousePriceAndTimeCoef);
                }
            }

            return res;
        }

        public int GetConstructionBlockPrice(SceneObjectType sot, int level) {
            var info = sot.SaleableInfo.GetLevelInfo(level);
            if (info == null) {
                return 0;
            }
            return info.ConstructionBlockPrice;
        }

        /// <summary>
        /// Sums the counts of black market pack items required by the level, keyed by pack type id;
        /// entries of type 3 with counts 2 and 5 give {3: 7}. Returns null, not an empty
        /// dictionary, when the level needs no packs.
        /// </summary>
        public Dictionary<int, int> GetBlackMarketPacksPrice(SceneObjectType type, int level) {

            Dictionary<int, int> packs = null;
            RequiredObject[] requiredObjects = type.SaleableInfo.GetLevelInfo(level).RequiredObjects;
            if (requiredObjects != null) {
                foreach (RequiredObject ro in requiredObjects) {
                    if (ro == null || ro.RequiredType != RequiredType.BlackMarketPackItem) {
                        continue;
                    }
                    if (packs == null) {
                        packs = new Dictionary<int, int>();
                    }
                    if (packs.ContainsKey(ro.TypeId)) {
                        packs[ro.TypeId] += ro.Count;
                    } else {
                        packs.Add(ro.TypeId, ro.Count);
                    }
                }
            }
            return packs;
        }

        /// <summary>
        /// The needed experience is capped at SaleableExperienceMaxCount, priced per point, raised
        /// to SaleableExperienceMinPrice, then rounded up to a multiple of 10: a raw price of 123.4
        /// becomes 130, and 130 stays 130.
        /// </summary>
        public Resources GetExperiencePrice() {

            BlackMarketSettings blackMarketSettings = AppModel.Settings.Features.BlackMarket;
            long neededXp = User.Experience.GetNeededExperience();
            bool oversize = neededXp > blackMarketSettings.SaleableExperienceMaxCount;
            if (oversize) {
                neededXp = blackMarketSettings.SaleableExperienceMaxCount;
            }

            double price = blackMarketSettings.SaleableExperienceCrystalPrice * neededXp;
            if (price < blackMarketSettings.SaleableExperienceMinPrice) {
                price = blackMarketSettings.SaleableExperienceMinPrice;
            }
            double priceIn10s = Math.Ceiling(price / 10) * 10;

            return Resources.FromGoldMoney(priceIn10s);

        }

        /// <summary>
        /// Levels are 1-based: level 1 reads LevelInfos[0], and a level of 0 or above the count
        /// returns null.
        /// </summary>
        public AllianceResources GetAllianceTechPrice(AllianceCityTechnologyType type, int level) {
            if (type == null || type.LevelInfos == null || level <= 0 || level > type.LevelInfos.Count) {
                return null;
            }
            var price = type.LevelInfos[level - 1].AllianceTechPointsPrice;
            return AllianceResources.FromTechPoints(price);
        }

        public AllianceResources GetAllianceCityPrice(int level) {
            StaticAllianceCityData cityData = StaticData.Current.AllianceCityData;
            if (cityData == null || cityData.CityLevelInfos == null || level <= 0 || level > cityData.CityLevelInfos.Count) {
                return null;
            }
            var price = cityData.CityLevelInfos[level - 1].UpgradePriceCash;
            return AllianceResources.FromCash(price);
        }

        /// <summary>
        /// Looks up the boosted object by id and hands it to the matching price method. The long id
        /// is cast to int for technologies, quests, skills and dragon abilities, and to a troops
        /// group for queue boosts. Returns null when no id is given or the boost type is not
        /// handled.
        /// </summary>
        public Resources GetInstantObjectPrice(BoostTypeId typeId, long? objectId) {

            if (!objectId.HasValue) {
                return null;
            }
            switch (typeId) {
                case BoostTypeId.InstantBuilding:
                    return GetInstantObjectBoostPrice(User.Sector.GetBuilding(objectId.Value));
                case BoostTypeId.InstantTechnology:
                    return GetInstantObjectBoostPrice(User.Technologies[(int)objectId.Value]);
                case BoostTypeId.InstantTroopsOrder:
                    return GetInstantTroopsOrderPrice(User.Troops.Factory.GetOrder(objectId.Value));
                case BoostTypeId.InstantTroopsQueue:
                case BoostTypeId.InstantTroopsQueueAvailable:
                    return GetInstantTroopsQueuePrice(User.Troops.Factory.GetOrders((TroopsGroupId)(int)objectId.Value));
                case BoostTypeId.DailyQuest:
                    return GetInstantDailyQuestPrice(User.Quests.GetStateByQuestId((int)objectId.Value));
                case BoostTypeId.InstantSkill:
                    return GetInstantSkillBoostPrice(User.Skills[(int)objectId.Value]);
                case BoostTypeId.InstantItemPowdering:
                case BoostTypeId.InstantInventoryItem:
                    return GetInstantObjectBoostPrice(User.Inventory.GetInventoryItem(objectId.Value));
                case BoostTypeId.InstantDragonAbility:
                    return GetInstantDragonAbilityBoostPrice(User.Dragon.GetAbility((int)objectId.Value));
                default:
                    return null;

            }

        }

        /// <summary>
        /// Throws when the quest has no deadline. There is no free window and no BoostMaxLimit cap
        /// here, but NormalizePrice still applies the static min and max.
        /// </summary>
        public Resources GetInstantDailyQuestPrice(QuestState state) {

            if (state.TimeDeadline == null) {
                throw new ArgumentException("can't calculate price without deadline time");
            }

            TimeSpan leftTime = state.TimeDeadline.Value - AppModel.ServerTime.UtcNow;
            double gmPrice = CalcSquare(leftTime.TotalHours);

            return Resources.FromGoldMoney(gmPrice);

        }

        /// <summary>
        /// Per-unit training time comes from the construction data, lengthened by the dragon
        /// adjustment. For a started order the finish is start plus per-unit time times pending
        /// count; an unstarted order uses the total count. With 2 minutes per unit, 30 pending and
        /// a start 20 minutes ago, 40 minutes are left, which at 30 gold per hour is 20 gold before
        /// the minimum and rounding.
        /// </summary>
        public Resources GetInstantTroopsOrderPrice(TroopsOrder order) {

            if (order == null) {
                return null;
            }

            TimeSpan constTime = TimeSpan.FromTicks(ConstructionData.GetConstructionTicks(order));
            TimeSpan trainTimeWithAcceleration = RemoveDragonBonusIfNeed(BoostTypeId.InstantTroopsOrder, constTime, order.TypeId);
            double trainTimeMin = trainTimeWithAcceleration.TotalMinutes;
            double trainTimeMinLeft;
            if (order.ConstructionInfo.ConstructionStartTime != null) {
                trainTimeMinLeft = (order.ConstructionInfo.ConstructionStartTime.Value.AddMinutes(trainTimeMin * order.PendingCount) - AppModel.ServerTime.UtcNow).TotalMinutes;
            }
            else {
                trainTimeMinLeft = trainTimeMin * order.TotalCount;
            }

            int oldBoostPrice = !EarlyIncubatorUnits.Contains((TroopsTypeId)order.TypeId) ? StaticData.Current.InstantTroopsOrderPricePerHour : 22;
            double gmPrice = trainTimeMinLeft / 60.0 * oldBoostPrice;
            int minPrice = StaticData.Current.InstantTroopsOrderMinPrice;
            if (gmPrice < minPrice) {
                gmPrice = minPrice;
            }

            return Resources.FromGoldMoney(gmPrice).Round();

        }

        /// <summary>
        /// Prices each order in the group the same way as GetInstantTroopsOrderPrice and sums them.
        /// The minimum price is applied once to the total, not to each order. Returns null for a
        /// null or empty array.
        /// </summary>
        public Resources GetInstantTroopsQueuePrice(TroopsOrder[] orders) {

            if (orders == null) {
                return null;
            }

            int orderCount = orders.Length;
            if (orderCount == 0) {
                return null;
            }

            // Running sum of the orders' gold prices.
            Resources res = new Resources();

            // Take(orderCount) takes all orders, since orderCount is the array length.
            foreach (TroopsOrder order in orders.Take(orderCount)) {

                TimeSpan constTime = TimeSpan.FromTicks(ConstructionData.GetConstructionTicks(order));
                TimeSpan trainTimeWithAcceleration = RemoveDragonBonusIfNeed(BoostTypeId.InstantTroopsQueue, constTime, order.TypeId);
                double trainTimeMin = trainTimeWithAcceleration.TotalMinutes;
                double trainTimeMinLeft;
                if (order.ConstructionInfo.ConstructionStartTime != null) {
                    trainTimeMinLeft = (order.ConstructionInfo.ConstructionStartTime.Value.AddMinutes(trainTimeMin * order.PendingCount) - AppModel.ServerTime.UtcNow).TotalMinutes;
                }
                else {
                    trainTimeMinLeft = trainTimeMin * order.TotalCount;
                }

                int boostPrice = !EarlyIncubatorUnits.Contains((TroopsTypeId)order.TypeId) ? StaticData.Current.InstantTroopsOrderPricePerHour : 22;
                res.Add(Resources.FromGoldMoney(trainTimeMinLeft * boostPrice / 60.0));

            }

            int minPrice = StaticData.Current.InstantTroopsOrderMinPrice;
            if (res.GoldMoney < minPrice) {
                res.GoldMoney = minPrice;
            }

            return res.Round();

        }

        /// <summary>
        /// Remaining time is taken from the finish time while the object is under construction,
        /// otherwise from the full construction seconds of its next level. The free check uses this
        /// time before the dragon adjustment. Additional levels skip both the NormalizePrice
        /// maximum and the BoostMaxLimit cap.
        /// </summary>
        public Resources GetInstantObjectBoostPrice(SceneObject sceneObject) {

            if (sceneObject == null) {
                return null;
            }

            TimeSpan leftTime;
            if (sceneObject.ConstructionInfo != null && sceneObject.ConstructionInfo.ConstructionFinishTime != null) {
                leftTime = sceneObject.ConstructionInfo.ConstructionFinishTime.Value - AppModel.ServerTime.UtcNow;
            }
            else {
                SaleableLevelInfo sli = sceneObject.Type.SaleableInfo.GetLevelInfo(sceneObject.NextLevel);
                if (sli == null) {
                    return null;
                }
                leftTime = TimeSpan.FromSeconds(sli.ConstructionSeconds);
            }

            // Returns a zero price, not null, so callers can still show a free boost.
            if (leftTime <= FreeBoostMinutes) {
                return Resources.FromGoldMoney(0);
            }

            leftTime = RemoveDragonBonusIfNeed(GetBoostTypeId(sceneObject), leftTime);

            // Only the time beyond the free window is charged: 65 minutes left leaves about 59.98
            // minutes, just under one hour, for CalcSquare.
            double leftTimeHours = (leftTime - FreeBoostMinutes).TotalHours;
            SaleableLevelInfo info = sceneObject.Type.SaleableInfo.GetLevelInfo(sceneObject.NextLevel);
            bool upperBoundOff = info != null && info.IsAdditionalLevel;
            double gmPrice = CalcSquare(leftTimeHours, upperBoundOff);

            int maxPrice = StaticData.Current.BoostMaxLimit;
            // A BoostMaxLimit of zero or less means no extra cap.
            if (!upperBoundOff && maxPrice > 0) {
                gmPrice = Math.Min(gmPrice, maxPrice);
            }

            return Resources.FromGoldMoney(gmPrice);

        }

        /// <summary>
        /// Maps an object to the boost type whose acceleration applies to it, checking building,
        /// technology, inventory item and troops in that order; the first matching flag wins, and
        /// null means no dragon adjustment.
        /// </summary>
        private BoostTypeId? GetBoostTypeId(SceneObject so) {
            if (so.IsBuilding) {
                return BoostTypeId.InstantBuilding;
            }
            if (so.IsTechnology) {
                return BoostTypeId.InstantTechnology;
            }
            if (so.IsInventoryItem) {
                return BoostTypeId.InstantInventoryItem;
            }
            if (so.IsTroops) {
                return BoostTypeId.InstantTroopsOrder;
            }
            return null;
        }

        /// <summary>
        /// Remaining return hours are rounded up, so 1.2 hours left costs two hours at
        /// InstantUnitReturnPricePerHour; no minimum or free window applies.
        /// </summary>
        public Resources GetInstantUnitReturnPrice(Unit unit) {
            DateTime time = unit.StateMovingBack.ArrivalTime;
            double leftTime = (time - AppModel.ServerTime.UtcNow).TotalHours;
            return Resources.Scale(StaticData.Current.InstantUnitReturnPricePerHour, Math.Ceiling(leftTime));
        }

        /// <summary>
        /// Alliance technology boosts have no free window and pass true to CalcSquare, so only the
        /// static minimum bounds the price.
        /// </summary>
        public Resources GetInstantAllianceTechPrice(AllianceCityTechnology technology) {

            ConstructionObjInfo info = technology.ConstructionObjInfo;
            // Reads .Value on the difference, so a technology without a finish time throws here.
            TimeSpan leftTime = (info.ConstructionFinishTime - AppModel.ServerTime.UtcNow).Value;
            double leftTimeHours = leftTime.TotalHours;
            double gmPrice = CalcSquare(leftTimeHours, true);

            return Resources.FromGoldMoney(gmPrice);

        }

        /// <summary>
        /// Same pricing as alliance technologies, from an explicit upgrade finish time.
        /// </summary>
        public Resources GetInstantAllianceCityPrice(DateTime upgradeFinishTime) {

            double leftTimeHours = (upgradeFinishTime - AppModel.ServerTime.UtcNow).TotalHours;
            double gmPrice = CalcSquare(leftTimeHours, true);

            return Resources.FromGoldMoney(gmPrice);

        }

        /// <summary>
        /// A skill without finish time gets an empty Resources and a warning rather than an
        /// exception. Skills have no free window and no dragon adjustment, but the BoostMaxLimit
        /// cap applies.
        /// </summary>
        private Resources GetInstantSkillBoostPrice(Skill skill) {

            if (skill.ConstructionInfo.ConstructionFinishTime == null) {
                Log.Warn("Cant get boost price: skill.ConstructionInfo.ConstructionFinishTime is null");
                return new Resources();
            }
            TimeSpan leftTime = skill.ConstructionInfo.ConstructionFinishTime.Value - AppModel.ServerTime.UtcNow;
            double leftTimeHours = leftTime.TotalHours;
            double gmPrice = CalcSquare(leftTimeHours);

            int maxPrice = StaticData.Current.BoostMaxLimit;
            if (maxPrice > 0) {
                gmPrice = Math.Min(gmPrice, maxPrice);
            }

            return Resources.FromGoldMoney(gmPrice);

        }

        /// <summary>
        /// Unlike object boosts, the dragon adjustment runs before the free check, so the
        /// lengthened time decides whether the boost is free.
        /// </summary>
        private Resources GetInstantDragonAbilityBoostPrice(Dragon.Data.Ability ability) {

            if (ability.ConstructionInfo.ConstructionFinishTime == null) {
                Log.Warn("Cant get boost price: ability.ConstructionInfo.ConstructionFinishTime is null");
                return new Resources();
            }

            TimeSpan leftTime = ability.ConstructionInfo.ConstructionFinishTime.Value - AppModel.ServerTime.UtcNow;
            leftTime = RemoveDragonBonusIfNeed(BoostTypeId.InstantDragonAbility, leftTime);
            if (leftTime <= FreeBoostMinutes) {
                return Resources.FromGoldMoney(0);
            }

            double leftTimeHours = (leftTime - FreeBoostMinutes).TotalHours;
            double gmPrice = CalcSquare(leftTimeHours);

            int maxPrice = StaticData.Current.BoostMaxLimit;
            if (maxPrice > 0) {
                gmPrice = Math.Min(gmPrice, maxPrice);
            }

            return Resources.FromGoldMoney(gmPrice);

        }

        /// <summary>
        /// Lengthens a duration by the share of acceleration that came from the dragon, so prices
        /// are computed as if that bonus were absent. The duration is returned unchanged when there
        /// is no boost type, the dragon feature is off, or dragon or effect data is missing.
        /// Acceleration values are percentages.
        /// </summary>
        private TimeSpan RemoveDragonBonusIfNeed(BoostTypeId? typeId, TimeSpan duration, int troopsTypeId = -1) {

            if (typeId == null) {
                return duration;
            }

            if (!AppModel.Settings.Features.Dragon.Enabled || !User.Dragon.HasData || !User.Effect.HasData) {
                return duration;
            }

            double dragonAccelerationValue = 0;
            double totalAccelerationValue = 0;
            // The null checks in these conditions add nothing, since typeId is known to be
            // non-null at this point.
            if (typeId == BoostTypeId.InstantBuilding && typeId != null) {
                dragonAccelerationValue = User.Effect.GetPowerEffect(EffectTypeId.DragonConstructionAcceleration);
                totalAccelerationValue = ConstructionData.BuildingAcceleration;
            } else if (typeId == BoostTypeId.InstantTechnology && typeId != null) {
                dragonAccelerationValue = User.Effect.GetPowerEffect(EffectTypeId.DragonResearchAcceleration);
                totalAccelerationValue = ConstructionData.ResearchAcceleration;
            } else if (typeId == BoostTypeId.InstantDragonAbility && typeId != null) {
                dragonAccelerationValue = User.Effect.GetPowerEffect(EffectTypeId.DragonAbilitiesResearchAcceleration);
                totalAccelerationValue = dragonAccelerationValue; // all dragon abilities have only dragon acceleration
            } else if (troopsTypeId != -1 &&
                       (typeId == BoostTypeId.InstantTroopsOrder || typeId == BoostTypeId.InstantTroopsQueue || typeId == BoostTypeId.InstantTroopsQueueAvailable)) {
                Dictionary<int, double> accelerationDictionary = ConstructionData.TroopsAcceleration;
                Dictionary<int, double> trainingEffects = User.Effect.GetPowerEffectsByTypes(EffectWrapperReadonly.TroopsTrainingBoostEffects);
                if (trainingEffects != null) {
                    var affectedTroopsTypesByEffect = StaticData.Current.DragonAbilitiesData.AffectedTroopsTypesByEffect;
                    int effectId = affectedTroopsTypesByEffect.SingleOrDefault(x => x.Value.Contains(troopsTypeId)).Key;
                    trainingEffects.TryGetValue(effectId, out dragonAccelerationValue);
                    totalAccelerationValue = accelerationDictionary[troopsTypeId];
                }
            }

            // With total 30 and dragon 10 the multiplier is 120/130, so one hour becomes 65
            // minutes; for dragon abilities total equals dragon, so a 25 percent effect turns one
            // hour into 75 minutes.
            if (dragonAccelerationValue > 0) {
                // formula: newValue = (1+total) / (1+dragon) * priceTime
                double totalBonus = totalAccelerationValue - dragonAccelerationValue;
                double multiplier = (100d + totalBonus) / (100d + totalAccelerationValue);
                double newTicks = duration.Ticks * (1.0/multiplier);
                long newTicksLong = (long) newTicks;
                return TimeSpan.FromTicks(newTicksLong);
            }

            return duration;

        }

        /// <summary>
        /// Price is the interpolated per-hour rate times the hours, then clamped and rounded to a
        /// multiple of 5; upperBoundOff removes only the maximum.
        /// </summary>
        public double CalcSquare(double timeInHours, bool upperBoundOff = false) {

            double pricePerHour = CalcPricePerHourSquare(timeInHours);
            double price = pricePerHour * timeInHours;
            return NormalizePrice(price, upperBoundOff);

        }

        /// <summary>
        /// Expects InstantObjectHours and InstantObjectPricePerHour to have equal length with hours
        /// ascending. Times at or below the first point get the first rate and times at or beyond
        /// the last point get the last rate. Between points, the rate follows a parabola through
        /// the point before and the two after, or a straight line in the last segment. For hours
        /// [1, 4, 10] and 2 hours, the parabola through all three points is used, and for 7 hours a
        /// line between 4 and 10.
        /// </summary>
        public double CalcPricePerHourSquare(double timeInHours) {

            double[] instantObjectHours = StaticData.Current.InstantObjectHours;
            double[] instantObjectPricePerHour = StaticData.Current.InstantObjectPricePerHour;

            double firstX = instantObjectHours[0];
            double firstY = instantObjectPricePerHour[0];
            double lastX = instantObjectHours[instantObjectHours.Length - 1];
            double lastY = instantObjectPricePerHour[instantObjectPricePerHour.Length - 1];

            if (timeInHours <= firstX) {
                return firstY;
            }
            if (timeInHours >= lastX) {
                return lastY;
            }
            // The loop stops at the first point at or above the time, so index i - 1 lies below
            // it.
            for (int i = 1; i < instantObjectPricePerHour.Length; i++) {
                if (timeInHours <= instantObjectHours[i]) {
                    if (i == instantObjectPricePerHour.Length - 1) {
                        return CalcYByTwoPoints(instantObjectHours[i - 1], instantObjectPricePerHour[i - 1], instantObjectHours[i],
                            instantObjectPricePerHour[i], timeInHours);
                    }
                    return CalcYByThreePoints(instantObjectHours[i - 1], instantObjectPricePerHour[i - 1], instantObjectHours[i],
                        instantObjectPricePerHour[i], instantObjectHours[i + 1], instantObjectPricePerHour[i + 1], timeInHours);
                }
            }
            throw new Exception();

        }

        /// <summary>
        /// Linear interpolation: through (0, 10) and (10, 20), x = 5 gives 15.
        /// </summary>
        private double CalcYByTwoPoints(double x1, double y1, double x2, double y2, double x) {
            return ((x - x1) * (y2 - y1) / (x2 - x1)) + y1;
        }

        /// <summary>
        /// Solves a, b and c of y = ax² + bx + c through the three points and evaluates it at x.
        /// Points (0, 0), (1, 1) and (2, 4) give a = 1 and b = c = 0, so x = 3 returns 9.
        /// </summary>
        private double CalcYByThreePoints(double x1, double y1, double x2, double y2, double x3, double y3, double x) {

            double first = (y3 - y1) * (x2 - x1) - (y2 - y1) * (x3 - x1);
            double second = (x3 * x3 - x1 * x1) * (x2 - x1) - (x2 * x2 - x1 * x1) * (x3 - x1);
            double a = first / second;
            double first1 = (y2 - y1 - a * (x2 * x2 - x1 * x1));
            double b = first1 / (x2 - x1);
            double c = y1 - a * x1 * x1 - b * x1;

            return a * x * x + b * x + c;

        }

        /// <summary>
        /// Prices below InstantObjectMinPrice return the minimum and prices above the maximum
        /// return the maximum, both unrounded. Prices in range are rounded up to a multiple of 5:
        /// 41 becomes 45 and 45 stays 45.
        /// </summary>
        public double NormalizePrice(double price, bool upperBoundOff = false) {

            double maxUpperBound;
            if (upperBoundOff) {
                maxUpperBound = double.MaxValue;
            } else {
                maxUpperBound = StaticData.Current.InstantObjectMaxPrice;
            }
            double minLowerBound = StaticData.Current.InstantObjectMinPrice;
            if (price < minLowerBound) {
                return minLowerBound;
            }
            if (price > maxUpperBound) {
                return maxUpperBound;
            }
            const double divideFactor = 5;
            double divided = Math.Ceiling(price / divideFactor);
            divided *= divideFactor;
            return divided;
        }

        /// <summary>
        /// The type is mapped with ToRegular before the lookup, and a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        public Resources GetResurrectionPrice(TroopsTypeId typeId) {
            Resources value = Resources.FromGoldMoney(ResurrectionPrices[(int) typeId.ToRegular()]);
            return value;
        }

        /// <summary>
        /// Sums price times count for each troops type, then subtracts the event resurrection
        /// discount as a percentage; 200 gold with a 10 percent discount becomes 180 before
        /// rounding.
        /// </summary>
        public Resources GetResurrectionPrice(Troops.Troops troops) {

            Resources res = new Resources();
            foreach (var pair in troops.CountByType) {
                res.GoldMoney += GetResurrectionPrice((TroopsTypeId)pair.Key).GoldMoney * (double)pair.Value;
            }

            double eventDiscount = User.GlobalEvents.StaticDiscounts.Resurrection;
            if (eventDiscount > 0) {
                res.GoldMoney = res.GoldMoney - ((res.GoldMoney * eventDiscount) / 100.0);
            }

            res.Round();

            return res;

        }

        /// <summary>
        /// Troop prices come from the black market table, reduced by the event discount percentage;
        /// Single throws unless exactly one entry matches. Drawings return their per-part price as
        /// it is, without discount or rounding, or fall back to the per-technology table, where a
        /// missing entry gives 0 gold. Other types yield null.
        /// </summary>
        public Resources GetBlackMarketPrice(int typeId) {

            SceneObjectType type = StaticData.GetObjectType(typeId);
            if (type == null) {
                return null;
            }

            Resources gmResult = null;
            if (type.TroopsInfo != null) {
                StaticBlackMarketData blackMarketData = StaticData.Current.BlackMarketData;
                BlackMarketTroopsType gmType = blackMarketData.TroopTypes.Single(t => (int) t.TroopsTypeId == typeId);
                gmResult = Resources.Scale(gmType.Price, (100.0 - User.GlobalEvents.StaticDiscounts.BlackMarket)/ 100.0);
            }
            // For a type with both troops and drawing info, the drawing price replaces the troop
            // price.
            if (type.DrawingInfo != null) {
                if (type.DrawingInfo.PricePerPart != null) {
                    return type.DrawingInfo.PricePerPart.Clone();
                }
                int goldMoney;
                StaticData.Current.BlackMarketData.PriceByTechnologyId.TryGetValue(typeId, out goldMoney);
                gmResult = Resources.FromGoldMoney(goldMoney);
            }

            return gmResult == null ? null : gmResult.Round();

        }

        public Resources GetBlackMarketItemPrice(int typeId) {
            return GetBlackMarketItemPrice(StaticData.Current.BlackMarketData.GetType(typeId));
        }

        /// <summary>
        /// Boosters and chests get their own event discount percentages; an item with both gets
        /// both discounts, one after the other.
        /// </summary>
        public Resources GetBlackMarketItemPrice(BlackMarketItem type) {

            if (type == null) {
                return null;
            }
            if (type.OriginalPrice == null) {
                return null;
            }

            Resources res = type.OriginalPrice.Clone();
            if (type.BoostData != null) {
                res.Scale((100.0 - User.GlobalEvents.StaticDiscounts.Boosters)/ 100.0);
            }
            if (type.ChestData != null) {
                res.Scale((100.0 - User.GlobalEvents.StaticDiscounts.Gems) / 100.0);
            }

            return res.Round();

        }

        /// <summary>
        /// Returns the first required object of the current level whose type is a drawing, or null.
        /// Buildings use the level of the user's highest building of that type as the index; other
        /// types use index 0. Level-specific required objects take precedence over the type-wide
        /// list.
        /// </summary>
        public Assets.Model.Gameplay.Common.SceneObjectTypes.SceneObjectType GetRequiredDrawingType(Assets.Model.Gameplay.Common.SceneObjectTypes.SceneObjectType sot) {

            var info = sot.SaleableInfo;
            if (info == null) {
                return null;
            }
            int level = 0;
            if (sot.IsBuilding) {
                level = User.Sector.GetBuildingWithMaxLevel(sot.Id).Level;
            }
            RequiredObject[] requiredObjects = (info.LevelInfos[level].RequiredObjects ?? info.RequiredObjects);
            if (requiredObjects == null) {
                return null;
            }
            foreach (RequiredObject ro in requiredObjects) {
                SceneObjectType objectType = StaticData.GetObjectType(ro.TypeId);
                if (objectType.DrawingInfo != null) {
                    return objectType;
                }
            }
            return null;

        }

        /// <summary>
        /// A scene object requirement is met by an active building with the given level and count,
        /// an active technology at that level, or a completed drawing of that type. Required types
        /// not listed here count as met.
        /// </summary>
        public bool HasRequiredObject(RequiredObject ro) {

            var count = ro.Count;
            switch (ro.RequiredType) {
                case RequiredType.SceneObject:
                    return User.Sector.HasActiveBuilding(ro.TypeId, ro.Level, count) ||
                        User.Technologies.HasActiveTechnology(ro.TypeId, ro.Level) ||
                        User.Drawings.HasCompleteDrawing(ro.TypeId);
                case RequiredType.Achievement:
                    return User.Quests.HasCompletedAchievement(ro.TypeId);
                case RequiredType.BlackMarketPackItem:
                    return User.BlackMarket.HasPackItems((BlackMarketPackType) ro.TypeId, ro.Count);
            }

            return true;
        }

        /// <summary>
        /// Returns the seconds elapsed since construction started while that is under 60, and null
        /// otherwise, or for objects that are neither buildings nor technologies or are not in
        /// progress. Started 45 seconds ago gives 45; started 75 seconds ago gives null. An
        /// in-progress object without start time throws.
        /// </summary>
        public int? GetCancelTimeLeftSeconds(SceneObject obj) {

            if (obj == null) {
                return null;
            }
            var building = obj.BuildingInfo != null;
            var technology = obj.TechnologyInfo != null;
            if (!building && !technology) {
                return null;
            }
            if (!obj.InProgress) {
                return null;
            }
            if (obj.ConstructionInfo.ConstructionStartTime == null) {
                throw new ArgumentNullException("obj", "obj.ConstructionInfo.ConstructionStartTime == null");
            }

            int diff = (int)(AppModel.ServerTime.UtcNow - obj.ConstructionInfo.ConstructionStartTime.Value).TotalSeconds;

            return diff < 60 ? (int?) diff : null;

        }

        /// <summary>
        /// Same 60-second rule as the scene object overload, applied to a dragon ability's
        /// construction info; a missing construction info returns null instead of throwing.
        /// </summary>
        public int? GetCancelTimeLeftSeconds(Dragon.Data.Ability obj) {

            if (obj == null) {
                return null;
            }
            if (obj.ConstructionInfo == null) {
                return null;
            }
            if (!obj.ConstructionInfo.IsInProgress) {
                return null;
            }
            if (obj.ConstructionInfo.ConstructionStartTime == null) {
                throw new ArgumentNullException("obj", "obj.ConstructionInfo.ConstructionStartTime == null");
            }

            int diff = (int)(AppModel.ServerTime.UtcNow - obj.ConstructionInfo.ConstructionStartTime.Value).TotalSeconds;

            return diff < 60 ? (int?)diff : null;

        }

    }
}
