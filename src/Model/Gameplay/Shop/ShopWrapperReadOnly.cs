/*
 * Computes gold and resource prices for shop purchases, instant completion boosts, troop
 * resurrection, black market goods, experience and alliance upgrades. It reads static tables from
 * StaticData and live state from the wrapped user. Most instant boosts share one pipeline: a
 * remaining duration becomes hours, CalcPricePerHourSquare interpolates a per-hour rate from the
 * InstantObjectHours and InstantObjectPricePerHour tables, and NormalizePrice clamps that rate
 * times the hours and rounds it up to 5 gold. Several boosts first subtract FreeBoostMinutes,
 * while troop orders are priced linearly at a fixed hourly rate. The resurrection price table is
 * never set here; the ShopWrapper subclass supplies it, and every GetResurrectionPrice call needs
 * it in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Artifacts;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using TroopsOrder = Assets.Model.Gameplay.Troops.TroopsOrder;

using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Common.Logging;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
namespace Assets.Model.Gameplay.Shop
{
    public class ShopWrapperReadOnly
    {
        /// <summary>
        /// Boosts whose duration is at or below this many minutes cost nothing, and longer
        /// durations are priced after this amount is subtracted; building, technology and dragon
        /// ability boosts use it.
        /// </summary>
        public const double FreeBoostMinutes = 5.1;

        protected ConstructionData ConstructionData;
        protected UserArtifactData ArtifactData;
        protected UserTroopsData TroopsData;
        protected UserGameData GameData;
        protected UserWrapper User;
        /// <summary>
        /// Keyed by regular troop type. ShopWrapper's setter is the only thing that fills it, and
        /// every GetResurrectionPrice overload reads it.
        /// </summary>
        protected Dictionary<TroopsTypeId, double> ResurrectionPrices;

        /// <summary>
        /// Order types charged a fixed 22 gold per hour of remaining time instead of the static
        /// InstantTroopsOrderPricePerHour rate.
        /// </summary>
        private readonly TroopsTypeId[] _earlyIncubatorUnits =
        {
            TroopsTypeId.EarlyIncubatorUnit1,
            TroopsTypeId.EarlyIncubatorUnit1Gold,
            TroopsTypeId.EarlyIncubatorUnit2,
            TroopsTypeId.EarlyIncubatorUnit2Gold,
            TroopsTypeId.EarlyIncubatorUnit3,
            TroopsTypeId.EarlyIncubatorUnit3Gold,
            TroopsTypeId.EarlyIncubatorUnit4,
            TroopsTypeId.EarlyIncubatorUnit4Gold,
        };

        protected ShopWrapperReadOnly(User user, UserWrapper wrapper)
        {
            // The wrapper serves live queries such as sector, technologies, troops, quests, dragon
            // and normalization time, while the raw user supplies the data objects cached below.
            User = wrapper;

            ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
            ArtifactData = user.GameData.ArtifactData.MustBeUpdatable();
            TroopsData = user.GameData.TroopsData.MustBeUpdatable();
            GameData = user.GameData.MustBeUpdatable();
        }

        /// <summary>    
        /// Gets the price of an object taking into account discounts and promo offers.
        /// Use this method to display prices on shop UI.
        /// </summary>
        /// <returns>The price.</returns>
        /// <param name="sot">Sot.</param>
        /// <param name="level">Level. If 0, then the price of the first level is returned</param>
        /// <param name="withOffers">If true, the price is calculated with discounts taken into account</param>
        public Resources GetPrice(SceneObjectType sot, int level, bool withOffers = true)
        {
            // Offer pricing logic
            if (sot.BuildingInfo != null && withOffers)
            {
                // Offer branches return before the level lookup, so level, the bank and warehouse
                // coefficient and artifact bonuses have no effect on these 5 gold prices.
                if (sot.Id == BuildingTypeId.RobotCenter
                    && ConstructionData.BuildRobotWithDiscount)
                {
                    return Resources.FromGoldMoney(5);
                }

                // The lab is offered at 5 gold only while the sector has none of it yet.
                if (sot.Id == BuildingTypeId.SiderisLab
                    && !User.Sector.HasAnyBuilding(BuildingTypeId.SiderisLab))
                {
                    return Resources.FromGoldMoney(5);
                }
            }

            var saleableInfo = sot.SaleableInfo.GetLevelInfo(level);
            // A level with no saleable info has no price, and callers receive null.
            if (saleableInfo == null)
            {
                return null;
            }

            var price = saleableInfo.Price.Clone();
            if (sot.Id == BuildingTypeId.Bank || sot.Id == BuildingTypeId.Warehouse)
            {
                var warehouseOrBank = User.Sector.GetBuildingsByType(sot.Id).ToList();
                // True when the sector already holds more than one building of this type, or
                // exactly one at its max level; for example, two banks at any level, or one bank
                // at max level, apply the coefficient.
                bool isFirstBuying = warehouseOrBank.Count > 1 ||
                                     (warehouseOrBank.Count == 1 && warehouseOrBank[0].Level == warehouseOrBank[0].MaxLevel);
                if (isFirstBuying)
                {
                    price.Scale(StaticData.Current.BankAndWarehousePriceAndTimeCoef);
                }
            }

            if (ArtifactData != null)
            {
                // Artifact bonuses are looked up for this one type only.
                var bonusesByAffectedTypes = ArtifactData.GetBonusesByAffectedTypes(new[] {sot.Id});

                ArtifactTypeInfo bonus;
                if (bonusesByAffectedTypes.TryGetValue(sot.Id, out bonus) && bonus.PriceBonus != null)
                {
                    // PriceBonus is a percentage: 20 gives a coefficient of 0.8, so 1000 money
                    // becomes 800. Only money, uranium, titanite and biochips are scaled; gold
                    // money is left as is.
                    var coefficient = 1 - bonus.PriceBonus.Value/100.0;
                    price.Money *= coefficient;
                    price.Uranium *= coefficient;
                    price.Titanite *= coefficient;
                    price.Biochips *= coefficient;
                }
            }

            return price;
        }

        /// <summary>
        /// Construction block cost for the level, or 0 when that level has no saleable info.
        /// </summary>
        public int GetConstructionBlockPrice(SceneObjectType sot, int level)
        {
            var saleableInfo = sot.SaleableInfo.GetLevelInfo(level);
            if (saleableInfo == null)
            {
                return 0;
            }
            return saleableInfo.ConstructionBlockPrice;
        }

        /// <summary>
        /// Dispatches on boost type. The object id means different things per type: a building id,
        /// a technology index, an order id, a troops group id, a quest id, a skill or an ability index. It
        /// returns null for an absent id or an unknown type.
        /// </summary>
        public Resources GetInstantObjectPrice(BoostTypeId boostTypeId, long? objectId)
        {
            if (objectId == null)
            {
                return null;
            }

            switch (boostTypeId)
            {
                case BoostTypeId.InstantBuilding:
                    return GetInstantObjectBoostPrice(User.Sector.GetBuilding(objectId.Value));
                case BoostTypeId.InstantTechnology:
                    // Technology, quest, skill and ability ids are cast from long to int before
                    // indexing.
                    return GetInstantObjectBoostPrice(User.Technologies[(int) objectId.Value]);
                case BoostTypeId.InstantTroopsOrder:
                    return GetInstantTroopsOrderPrice(User.Troops.Factory.GetOrder(objectId.Value));
                case BoostTypeId.InstantTroopsQueue:
                    // The id is read as a troops group, and all of its orders are priced together.
                    return GetInstantTroopsQueuePrice(User.Troops.Factory.GetOrders((TroopsGroupId)objectId.Value));
                case BoostTypeId.DailyQuest:
                    return GetInstantDailyQuestPrice(User.Quests.GetStateById((int) objectId.Value));
                case BoostTypeId.InstantSkill:
                    return GetInstantSkillBoostPrice(User.Skills[(int) objectId.Value]);              
                case BoostTypeId.InstantDragonAbility:
                    return GetInstantDragonAbilityBoostPrice(User.Dragon.GetAbility((int)objectId.Value));
                default:
                    return null;
            }
        }

        public Resources GetInstantDailyQuestPrice(QuestState state)
        {
            if (state.TimeDeadline == null)
            {
                throw new ArgumentException("can't calculate price without deadline time");
            }

            // No free minutes apply here. Past the deadline the hours turn negative, the curve
            // returns its lowest rate, the product is negative, and NormalizePrice lifts it to the
            // minimum price.
            var timeLeft = state.TimeDeadline.Value - User.Normalization.Time;
            return Resources.FromGoldMoney(CalcSquare(timeLeft.TotalHours));
        }

        /// <summary>
        /// Prices finishing one troop order linearly by remaining minutes rather than through the
        /// instant curve; a null order gives null.
        /// </summary>
        public Resources GetInstantTroopsOrderPrice(TroopsOrder order)
        {
            if (order == null)
            {
                return null;
            }

            // Integer division drops leftover seconds, so a 150-second unit counts as 2 minutes.
            long unitConstructionMinutes =
                StaticData.GetObjectType(order.TypeId).SaleableInfo.LevelInfos[0].ConstructionSeconds/60;
            double leftMinutes;
            // Started orders are priced from the start time, plus the pending units' time, up to
            // now; orders not yet started pay for every unit.
            if (order.ConstructionInfo.ConstructionStartTime.HasValue)
            {
                // For discarded queue only completion progress of first unit is taken into account
                leftMinutes =
                    (order.ConstructionInfo.ConstructionStartTime.Value.AddMinutes(unitConstructionMinutes*order.PendingCount) -
                     AppModel.ServerTime.UtcNow).TotalMinutes;
            }
            else
            {
                leftMinutes = unitConstructionMinutes*order.TotalCount;
            }

            var goldPerHour = _earlyIncubatorUnits.Contains((TroopsTypeId) order.TypeId)
                ? 22
                : StaticData.Current.InstantTroopsOrderPricePerHour;

            // Example: 90 minutes left at 22 gold per hour gives 33 gold.
            var price = leftMinutes/60*goldPerHour;

            // The minimum is applied before rounding.
            int minPrice = StaticData.Current.InstantTroopsOrderMinPrice;
            if (price < minPrice)
            {
                price = minPrice;
            }

            var prices = Resources.FromGoldMoney(price);
            prices.Round();
            return prices;
        }

        /// <summary>
        /// Prices a whole queue as the sum of each order's remaining time at that order's own rate;
        /// a null or empty queue gives null.
        /// </summary>
        public Resources GetInstantTroopsQueuePrice(TroopsOrder[] orders)
        {
            if (orders == null || orders.Length == 0)
            {
                return null;
            }

            int unitsDiscarded = orders.Length;
            var prices = new Resources();
            foreach (var order in orders.Take(unitsDiscarded))
            {
                // Time already spent on an order is subtracted from the full time of all its
                // units; unstarted orders subtract nothing.
                double completedMinutes = 0;
                if (order.ConstructionInfo.ConstructionStartTime.HasValue)
                {
                    completedMinutes =
                        (AppModel.ServerTime.UtcNow - order.ConstructionInfo.ConstructionStartTime.Value).TotalMinutes;
                }

                long unitConstructionMinutes =
                    StaticData.GetObjectType(order.TypeId).SaleableInfo.LevelInfos[0].ConstructionSeconds/60;
                double leftMinutes = unitConstructionMinutes*order.TotalCount - completedMinutes;

                int goldPerHour = _earlyIncubatorUnits.Contains((TroopsTypeId) order.TypeId)
                    ? 22
                    : StaticData.Current.InstantTroopsOrderPricePerHour;

                // Each order adds its own gold share, so orders with different rates are priced
                // separately before summing.
                prices.Add(Resources.FromGoldMoney(leftMinutes*goldPerHour/60));
            }

            // Unlike the single order price, the sum is rounded first and then raised to
            // InstantTroopsOrderMinPrice.
            prices.Round();
            int priceLimit = StaticData.Current.InstantTroopsOrderMinPrice;
            if (prices.GoldMoney < priceLimit)
            {
                prices.GoldMoney = priceLimit;
            }

            return prices;
        }

        /// <summary>
        /// Prices finishing a building or technology; a null object gives null.
        /// </summary>
        public Resources GetInstantObjectBoostPrice(SceneObject sceneObject)
        {
            if (sceneObject == null)
            {
                return null;
            }

            TimeSpan span;
            // A known finish time prices the time left; otherwise the next level's full
            // construction time is priced.
            if (sceneObject.ConstructionInfo != null && sceneObject.ConstructionInfo.ConstructionFinishTime != null)
            {
                span = sceneObject.ConstructionInfo.ConstructionFinishTime.Value - User.Normalization.Time;
            }
            else
            {
                SaleableLevelInfo info;
                try
                {
                    info = sceneObject.Type.SaleableInfo.GetLevelInfo(sceneObject.NextLevel);
                }
                catch (ClientLogicException)
                {
                    // When the next level lookup throws a ClientLogicException, the boost is
                    // charged at InstantObjectMaxPrice.
                    return Resources.FromGoldMoney(StaticData.Current.InstantObjectMaxPrice);
                }
                if (info == null)
                {
                    return null;
                }
                span = TimeSpan.FromSeconds(info.ConstructionSeconds);
            }

            // Example: 65.1 minutes left leaves exactly 1 hour after the free 5.1 minutes, so the
            // price is CalcSquare(1).
            if (span.TotalMinutes <= FreeBoostMinutes)
            {
                return Resources.FromGoldMoney(0);
            }
            var hours = (span - TimeSpan.FromMinutes(FreeBoostMinutes)).TotalHours;

            return Resources.FromGoldMoney(CalcSquare(hours));
        }

        public Resources GetInstantUnitReturnPrice(Unit unit)
        {
            // Reads the moving-back state's arrival time. Part hours round up, so 1.2 hours bills
            // 2 hours of InstantUnitReturnPricePerHour.
            var arrivalTime = unit.StateMovingBack.ArrivalTime;
            var hours = (arrivalTime - User.Normalization.Time).TotalHours;
            var price = StaticData.Current.InstantUnitReturnPricePerHour;
            return Resources.Scale(price, Math.Ceiling(hours));
        }

        private Resources GetInstantSkillBoostPrice(Skill skill)
        {
            // No free minutes are taken off, and the finish time must be set because Value is read
            // directly.
            var span = skill.ConstructionInfo.ConstructionFinishTime.Value - User.Normalization.Time;
            var hours = span.TotalHours;
            var squarePrice = CalcSquare(hours); 
            // After the usual curve and clamping, skill boosts are also held to at most 5950 gold.
            squarePrice = Math.Min(squarePrice, 5950);
            return Resources.FromGoldMoney(squarePrice);
        }

        /// <summary>
        /// Total price for a duration: the interpolated per-hour rate times the hours, then clamped
        /// and rounded. upperBoundOff removes the InstantObjectMaxPrice cap, as the alliance boosts
        /// do.
        /// </summary>
        public double CalcSquare(double timeInHours, bool upperBoundOff = false)
        {
            return NormalizePrice(CalcPricePerHourSquare(timeInHours)*timeInHours, upperBoundOff);
        }

        /// <summary>
        /// Returns a rate per hour, not a total. The two static tables are read as aligned
        /// breakpoints with hours in ascending order; times at or beyond the first or last
        /// breakpoint get that end's rate.
        /// </summary>
        public double CalcPricePerHourSquare(double timeInHours)
        {
            double[] xTimeInHours = Assets.Model.Gameplay.Static.StaticData.Current.InstantObjectHours;
            double[] yPricePerHour = Assets.Model.Gameplay.Static.StaticData.Current.InstantObjectPricePerHour;
            double xMin = xTimeInHours[0];
            double yMin = yPricePerHour[0];
            double xMax = xTimeInHours[xTimeInHours.Length - 1];
            double yMax = yPricePerHour[yPricePerHour.Length - 1];

            if (timeInHours <= xMin)
            {
                return yMin;
            }
            if (timeInHours >= xMax)
            {
                return yMax;
            }
            // Piece wise square function. Uses three neighbour point for approximation
            for (int i = 1; i < yPricePerHour.Length; i++)
            {
                // The first breakpoint at or above the time picks segment i, which runs from point
                // i-1 to point i; the parabola is fitted through points i-1, i and i+1.
                if (timeInHours <= xTimeInHours[i])
                {
                    if (i == yPricePerHour.Length - 1)
                    {
                        // last segment. Use linear approximation due to the lack of neighbour points
                        return CalcYByTwoPoints(xTimeInHours[i - 1], yPricePerHour[i - 1], xTimeInHours[i],
                            yPricePerHour[i], timeInHours);
                    }
                    return CalcYByThreePoints(xTimeInHours[i - 1], yPricePerHour[i - 1], xTimeInHours[i],
                        yPricePerHour[i], xTimeInHours[i + 1], yPricePerHour[i + 1], timeInHours);
                }
            }
            throw new Exception();
        }

        /// <summary>
        /// Straight line through two points; for example, (1,10) and (3,20) at x = 2 give 15.
        /// </summary>
        private double CalcYByTwoPoints(double x1, double y1, double x2, double y2, double x)
        {
            return (x - x1)*(y2 - y1)/(x2 - x1) + y1;
        }

        /// <summary>
        /// Fits y = A*x*x + B*x + C exactly through the three points and evaluates it at x.
        /// Example: (0,0), (1,1) and (2,4) give a = 2 and b = 2, so A = 1, B = 0 and C = 0, and x =
        /// 1.5 yields 2.25.
        /// </summary>
        private double CalcYByThreePoints (double x1, double y1, double x2, double y2, double x3, double y3, double x)
        {
            double a = (y3 - y1)*(x2 - x1) - (y2 - y1)*(x3 - x1);
            double b =   (x3*x3 - x1*x1)*(x2 - x1) - (x2*x2 - x1*x1)*(x3 - x1);
            double A = a / b;
            double B = (y2 - y1 - A * (x2*x2 - x1*x1)) / (x2 - x1);
            double C = y1 - A*x1*x1 - B*x1;
            return A*x*x + B*x + C;
        }

        /// <summary>
        /// Out-of-range prices return the bound itself without rounding. Prices in range round up
        /// to a multiple of 5, so 12.3 becomes 15 and 15 stays 15.
        /// </summary>
        public double NormalizePrice(double price, bool upperBoundOff = false)
        {
            double maxPrice = upperBoundOff ? double.MaxValue : StaticData.Current.InstantObjectMaxPrice;
            double minPrice = StaticData.Current.InstantObjectMinPrice;
            if (price < minPrice)
            {
                return minPrice;
            }

            if (price > maxPrice)
            {
                return maxPrice;
            }
            
            // Round to upper 5 gold
            double roundPrice = Math.Ceiling(price/5.0);
            roundPrice *= 5;
            return roundPrice;
        }

        public Resources GetResurrectionPrice(TroopsTypeId typeId)
        {
            // The type is passed through ToRegular before the lookup; a type with no entry throws
            // KeyNotFoundException.
            return Resources.FromGoldMoney(ResurrectionPrices[typeId.ToRegular()]);
        }

        public Resources GetResurrectionPrice(int typeId, int count)
        {
            var result = new Resources();
            result.GoldMoney += GetResurrectionPrice((TroopsTypeId)typeId).GoldMoney * count;
            // The discount tier depends on the total, so the discount is applied once to the
            // summed price, which is then rounded to whole gold.
            GetDiscount(result);
            result.GoldMoney = Math.Round(result.GoldMoney);
            return result;
        }

        public Resources GetResurrectionPrice(Troops.Troops troops)
        {
            var result = new Resources();
            foreach (int typeId in troops.CountByType.Keys)
            {
                // CountByType holds a count per troop type id, and each type's unit price is
                // multiplied by its count.
                result.GoldMoney += GetResurrectionPrice((TroopsTypeId)typeId).GoldMoney * troops.CountByType[typeId];
            }
            GetDiscount(result);
            result.GoldMoney = Math.Round(result.GoldMoney);
            return result;
        }

        /// <summary>
        /// Lowers price.GoldMoney in place by a percentage chosen from ResurrectionData.
        /// </summary>
        private static void GetDiscount(Resources price)
        {
            StaticResurrectionData data = StaticData.Current.ResurrectionData;
            double priceCalcDiscount = data.PriceCalcDiscountMax;
            // A positive StaticDiscount overrides the tiers and is used without capping or
            // flooring.
            if (data.StaticDiscount > 0)
            {
                priceCalcDiscount = data.StaticDiscount;
            }
            else
            {
                // Tiers by total gold: at or below the min threshold the min discount applies,
                // below the average threshold the first linear formula, below the max threshold
                // the second; anything higher keeps PriceCalcDiscountMax.
                if (price.GoldMoney <= data.GoldMoneyForMinDiscount)
                {
                    priceCalcDiscount = data.PriceCalcDiscountMin;
                }
                else if (price.GoldMoney < data.GoldMoneyForAverageDiscount)
                {
                    priceCalcDiscount =
                        (data.PriceCalcRatioA1*price.GoldMoney + data.PriceCalcRatioC1)/data.PriceCalcRatioB1;
                }
                else if (price.GoldMoney < data.GoldMoneyForMaxDiscount)
                {
                    priceCalcDiscount =
                        (data.PriceCalcRatioA2*price.GoldMoney + data.PriceCalcRatioC2)/data.PriceCalcRatioB2;
                }

                if (priceCalcDiscount > data.PriceCalcDiscountMax)
                {
                    priceCalcDiscount = data.PriceCalcDiscountMax;
                }
                
                // Cuts to one decimal place downward, so 7.37 becomes 7.3.
                priceCalcDiscount = Math.Floor(priceCalcDiscount*10)/10;
            }
            // Example: a 10 percent discount on 200 gold leaves 180.
            price.GoldMoney -= (price.GoldMoney*priceCalcDiscount/100);
        }

        /// <summary>
        /// Troops use the black market troop table; drawings use their per-part price or else the
        /// technology table.
        /// </summary>
        public Resources GetBlackMarketPrice(int typeId)
        {
            SceneObjectType type = StaticData.GetObjectType(typeId);
            if (type == null)
            {
                return null;
            }
            if (type.TroopsInfo != null)
            {
                StaticBlackMarketData data = StaticData.Current.BlackMarketData;
                // Single throws unless exactly one black market troop entry matches the id.
                BlackMarketTroopsType blackMarketType = data.TroopTypes.Single(delegate(BlackMarketTroopsType t)
                                                                                   { return (int) t.TroopsTypeId == typeId; });
                return blackMarketType.Price.Clone();
            }
            if (type.DrawingInfo != null)
            {
                if (type.DrawingInfo.PricePerPart != null)
                {
                    return type.DrawingInfo.PricePerPart.Clone();
                }
                int price;
                // A technology missing from the table leaves the price at 0, which gives a free
                // price.
                StaticData.Current.BlackMarketData.PriceByTechnologyId.TryGetValue(typeId, out price);
                return Resources.FromGoldMoney(price);
            }
            // Types that are neither troops nor drawings are rejected.
            throw new ArgumentException("typeId");
        }

        /// <summary>
        /// Finds a drawing among the objects required to buy the type; null when the type is not
        /// saleable or has no requirements.
        /// </summary>
        public SceneObjectType GetRequiredDrawingType(SceneObjectType sot)
        {
            SaleableTypeInfo info = sot.SaleableInfo;
            if (info == null)
            {
                return null;
            }

            // Buildings index the level infos by the level of the highest built copy; other types
            // use entry 0.
            int level = sot.IsBuilding ? User.Sector.GetBuildingWithMaxLevel(sot.Id).Level : 0;
            // Level-specific requirements take priority over the type-wide list.
            RequiredObject[] requiredObjects = info.LevelInfos[level].RequiredObjects ?? info.RequiredObjects;
            if (requiredObjects == null)
            {
                return null;
            }
            
            // Returns the first required type that is a drawing; any later ones are ignored.
            foreach (var requiredObject in requiredObjects)
            {
                SceneObjectType type = StaticData.GetObjectType(requiredObject.TypeId);

                if (type.DrawingInfo != null)
                {
                    return type;
                }
            }
            return null;
        }

        public bool HasRequiredObject(RequiredObject ro)
        {
            switch (ro.RequiredType)
            {
                case RequiredType.SceneObject:
                    // An active building or technology at that level, or a complete drawing with
                    // that id, satisfies the requirement.
                    return User.Sector.HasActiveBuilding(ro.TypeId, ro.Level) ||
                           User.Technologies.HasActiveTechnology(ro.TypeId, ro.Level) ||
                           User.Drawings.HasCompleteDrawing(ro.TypeId);
                case RequiredType.Achievement:
                    return User.Quests.HasCompletedAchievement(ro.TypeId);
                // Other requirement types are not checked here and count as met.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns the seconds elapsed since construction started while that number is under 51,
        /// otherwise null; only buildings and technologies in progress qualify.
        /// </summary>
        public int? GetCancelTimeLeftSeconds(SceneObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            if ((obj.BuildingInfo == null && obj.TechnologyInfo == null) || !obj.InProgress)
            {
                return null;
            }

            // An in-progress object without a start time is treated as invalid input and throws.
            if (obj.ConstructionInfo.ConstructionStartTime == null)
            {
                throw new ArgumentNullException("obj", "obj.ConstructionInfo.ConstructionStartTime == null");
            }

            int timeLeft = (int) (AppModel.ServerTime.UtcNow - obj.ConstructionInfo.ConstructionStartTime.Value).TotalSeconds;
            return timeLeft < 51 ? timeLeft : (int?) null;
        }

        /// <summary>
        /// Works like the scene object overload but for dragon abilities, and its window is under
        /// 60 seconds.
        /// </summary>
        public int? GetCancelTimeLeftSeconds(Assets.Model.Base.Gameplay.Dragon.Data.Ability obj)
        {
            if (obj == null || obj.ConstructionInfo == null || !obj.ConstructionInfo.IsInProgress)
            {
                return null;
            }
            if (obj.ConstructionInfo.ConstructionStartTime == null)
            {
                throw new ArgumentNullException("obj", "obj.ConstructionInfo.ConstructionStartTime == null");
            }

            int diff = (int)(AppModel.ServerTime.UtcNow - obj.ConstructionInfo.ConstructionStartTime.Value).TotalSeconds;
            return diff < 60 ? (int?)diff : null;
        }

        /// <summary>
        /// Static logger, used when a dragon ability boost cannot be priced.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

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
        /// Fixed instant price for a building level. Returns null for non-buildings, for levels
        /// without level info or instant price, and for levels with zero construction time.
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
        /// Counts the black market pack items a level requires, keyed by pack type id. Duplicate
        /// ids add up, so entries of 2 and 3 give 5. Returns null rather than an empty dictionary
        /// when there are none.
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
        /// Prices the experience still needed, capped at SaleableExperienceMaxCount, at a per-point
        /// crystal price with a minimum, rounded up to a multiple of 10; for example, 1234 points
        /// at 0.5 gives 617, billed as 620.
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
        /// Levels are 1-based, so level 1 reads LevelInfos[0]. A null type, missing infos, or a
        /// level outside 1 to Count returns null.
        /// </summary>
        public AllianceResources GetAllianceTechPrice(AllianceCityTechnologyType type, int level) {
            if (type == null || type.LevelInfos == null || level <= 0 || level > type.LevelInfos.Count) {
                return null;
            }
            var price = type.LevelInfos[level - 1].AllianceTechPointsPrice;
            return AllianceResources.FromTechPoints(price);
        }

        /// <summary>
        /// Uses the same 1-based indexing into CityLevelInfos and returns the upgrade cash cost as
        /// alliance resources.
        /// </summary>
        public AllianceResources GetAllianceCityPrice(int level) {
            StaticAllianceCityData cityData = StaticData.Current.AllianceCityData;
            if (cityData == null || cityData.CityLevelInfos == null || level <= 0 || level > cityData.CityLevelInfos.Count) {
                return null;
            }
            var price = cityData.CityLevelInfos[level - 1].UpgradePriceCash;
            return AllianceResources.FromCash(price);
        }

        /// <summary>
        /// The checks are ordered, so an object matching several categories maps to the first one
        /// in this order: building, technology, inventory item, then troops.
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

        public Resources GetInstantAllianceTechPrice(AllianceCityTechnology technology) {

            ConstructionObjInfo info = technology.ConstructionObjInfo;
            // Value throws InvalidOperationException when the finish time is null. No free minutes
            // apply, and the max price cap is lifted.
            TimeSpan leftTime = (info.ConstructionFinishTime - AppModel.ServerTime.UtcNow).Value;
            double leftTimeHours = leftTime.TotalHours;
            double gmPrice = CalcSquare(leftTimeHours, true);

            return Resources.FromGoldMoney(gmPrice);

        }

        public Resources GetInstantAllianceCityPrice(DateTime upgradeFinishTime) {

            // Priced like the alliance technology boost: the remaining hours go through CalcSquare
            // without the upper cap.
            double leftTimeHours = (upgradeFinishTime - AppModel.ServerTime.UtcNow).TotalHours;
            double gmPrice = CalcSquare(leftTimeHours, true);

            return Resources.FromGoldMoney(gmPrice);

        }

        private Resources GetInstantDragonAbilityBoostPrice(Assets.Model.Base.Gameplay.Dragon.Data.Ability ability) {

            // A missing finish time is logged and priced as an empty Resources instead of failing.
            if (ability.ConstructionInfo.ConstructionFinishTime == null) {
                Log.Warn("Cant get boost price: ability.ConstructionInfo.ConstructionFinishTime is null");
                return new Resources();
            }

            TimeSpan leftTime = ability.ConstructionInfo.ConstructionFinishTime.Value - AppModel.ServerTime.UtcNow;
            // The dragon's own acceleration is taken out first, so the boost is priced on the
            // longer time the ability would take without it.
            leftTime = RemoveDragonBonusIfNeed(BoostTypeId.InstantDragonAbility, leftTime);
            if (leftTime.TotalMinutes <= FreeBoostMinutes) {
                return Resources.FromGoldMoney(0);
            }

            double leftTimeHours = (leftTime - TimeSpan.FromMinutes(FreeBoostMinutes)).TotalHours;
            double gmPrice = CalcSquare(leftTimeHours);

            // A positive BoostMaxLimit caps the price; zero or a negative value leaves it
            // uncapped.
            int maxPrice = StaticData.Current.BoostMaxLimit;
            if (maxPrice > 0) {
                gmPrice = Math.Min(gmPrice, maxPrice);
            }

            return Resources.FromGoldMoney(gmPrice);

        }

        /// <summary>
        /// Stretches a duration back to what it would be without the dragon's share of the
        /// acceleration. Each boost type reads its own dragon effect and total acceleration, and
        /// troops also need troopsTypeId. Unknown types, a disabled dragon feature or missing data
        /// leave the duration unchanged.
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
            // Buildings and technologies compare the dragon effect with ConstructionData's
            // building or research acceleration.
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
                // Without training effects both values stay 0, and the duration is returned
                // unchanged.
                if (trainingEffects != null) {
                    var affectedTroopsTypesByEffect = StaticData.Current.DragonAbilitiesData.AffectedTroopsTypesByEffect;
                    // Finds the single effect whose affected troop list contains this type; with
                    // no match, the default key 0 is used.
                    int effectId = affectedTroopsTypesByEffect.SingleOrDefault(x => x.Value.Contains(troopsTypeId)).Key;
                    trainingEffects.TryGetValue(effectId, out dragonAccelerationValue);
                    // This indexer throws KeyNotFoundException if the troop type has no
                    // acceleration entry.
                    totalAccelerationValue = accelerationDictionary[troopsTypeId];
                }
            }

            if (dragonAccelerationValue > 0) {
                // formula: newValue = (1+total) / (1+dragon) * priceTime
                double totalBonus = totalAccelerationValue - dragonAccelerationValue;
                // Example: a total of 50 and a dragon share of 20 give a multiplier of 130/150,
                // and dividing by it turns 130 minutes into 150.
                double multiplier = (100d + totalBonus) / (100d + totalAccelerationValue);
                double newTicks = duration.Ticks * (1.0/multiplier);
                // The cast truncates any fractional ticks.
                long newTicksLong = (long) newTicks;
                return TimeSpan.FromTicks(newTicksLong);
            }

            return duration;

        }

            const double divideFactor = 5;

        public Resources GetBlackMarketItemPrice(int typeId) {
            // Looks up the item by id in the black market data and prices it with the overload
            // below.
            return GetBlackMarketItemPrice(StaticData.Current.BlackMarketData.GetType(typeId));
        }

        public Resources GetBlackMarketItemPrice(BlackMarketItem type) {

            if (type == null) {
                return null;
            }
            if (type.OriginalPrice == null) {
                return null;
            }

            Resources res = type.OriginalPrice.Clone();
            // Discounts are percentages off, so a booster discount of 25 scales the price by 0.75.
            // An item with both boost and chest data gets both discounts in turn.
            if (type.BoostData != null) {
                res.Scale((100.0 - User.GlobalEvents.StaticDiscounts.Boosters)/ 100.0);
            }
            if (type.ChestData != null) {
                res.Scale((100.0 - User.GlobalEvents.StaticDiscounts.Gems) / 100.0);
            }

            res.Round();
            return res;

        }
    }
}
