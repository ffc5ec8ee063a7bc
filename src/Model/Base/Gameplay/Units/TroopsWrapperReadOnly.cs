/*
 * Computes a user's troop statistics for display and planning: attack, defence, recon, speed,
 * upkeep and carrying capacity. Each starts as a level-1 base value from static troop data and is
 * scaled by a percentage bonus summed from technologies, alliance achievements, VIP, gems,
 * inventory, effects and alliance city technology. The Pure methods supply base values and the
 * matching Bonus methods supply bonuses, and the public getters combine them as (1 + bonus / 100)
 * * base, except consumption, which its bonus reduces. It also filters stored troop losses,
 * reports hospital resurrection percentages, and works out how support troops fill a strategy
 * unit's capacity. Per-user state is read through references captured in the constructor, so
 * results reflect the user's data at call time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Units
{
    /// <summary>
    /// The constructor is protected, so only derived classes can create this view.
    /// </summary>
    public abstract class TroopsWrapperReadOnly
    {
        public UserEvent OnTroopsChanged = new UserEvent("Troops.OnTroopsChanged");
        public UserEvent OnLossesChanged = new UserEvent("Troops.OnLoosesChanged");
        protected UserTroopsData TroopsData;
        protected TechnologyCenter TechnologyCenter;
        protected UserWrapper User;
        protected UserGameData GameData;
        protected TroopsFactoryWrapper FactoryWrapper;
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Captures the user's troop data, technology center and game data, each passed through
        /// MustBeUpdatable. It also stores the given wrapper, which every VIP, gem, inventory,
        /// effect, alliance, skill and stats lookup below goes through, and builds a new factory
        /// wrapper for the same user.
        /// </summary>
        protected TroopsWrapperReadOnly(User user, UserWrapper wrapper)
        {
            TroopsData = user.GameData.TroopsData.MustBeUpdatable();
            TechnologyCenter = user.GameData.TechnologyCenter.MustBeUpdatable();
            User = wrapper;
            FactoryWrapper = new TroopsFactoryWrapper(user);
            GameData = user.GameData.MustBeUpdatable();
        }

        /// <summary>
        /// Returns the stored Troops object as held in the troop data, with no filtering.
        /// </summary>
        public Troops.Troops Get()
        {
            return TroopsData.Troops;
        }

        /// <summary>
        /// Exposes the factory wrapper through its read-only base type.
        /// </summary>
        public TroopsFactoryWrapperReadOnly Factory
        {
            get { return FactoryWrapper; }
        }

        /// <summary>
        /// The Raw properties return the stored lists unfiltered, including expired or empty
        /// entries; Losses and FreeLosses run them through GetLosses instead.
        /// </summary>
        public List<TroopsLosses> RawLosses
        {
            get { return TroopsData.TroopsLosses; }
        }

        public List<TroopsLosses> RawFreeLosses
        {
            get { return TroopsData.FreeTroopsLosses; }
        }

        public List<TroopsLosses> Losses
        {
            get { return GetLosses(TroopsData.TroopsLosses); }
        }

        public List<TroopsLosses> FreeLosses
        {
            get { return GetLosses(TroopsData.FreeTroopsLosses); }
        }

        /// <summary>
        /// Keeps entries whose ExpirationDate is still after User.Normalization.Time and whose
        /// Losses are not empty, adding each kept entry's Clone() result. Returns null rather than
        /// an empty list when the input is null or empty, and also when no entry passes the filter,
        /// so callers must null-check.
        /// </summary>
        private List<TroopsLosses> GetLosses(List<TroopsLosses> losses)
        {
            if (losses == null || losses.Count == 0)
            {
                return null;
            }

            List<TroopsLosses> filteredLosses = null;
            foreach (var troopsLosses in losses.Where(l => User.Normalization.Time < l.ExpirationDate && !l.Losses.IsEmpty))
            {
                if (filteredLosses == null)
                {
                    filteredLosses = new List<TroopsLosses>();
                }
                filteredLosses.Add(troopsLosses.Clone());
            }

            return filteredLosses;
        }

        /// <summary>
        /// Example: a pure attack of 100 with a summed bonus of 25 gives (1 + 25 / 100) * 100 =
        /// 125.
        /// </summary>
        public double GetAttackPower(SceneObjectType troopType)
        {
            var pureAttack = GetPureAttackPower(troopType);
            double bonus = GetAttackPowerBonus(troopType);
            var total = (1 + bonus / 100) * pureAttack;

            return total;
        }

        /// <summary>
        /// Bonuses are percentage points added together, not compounded: 10 from technologies and 5
        /// from VIP give 15, not 15.5.
        /// </summary>
        public double GetAttackPowerBonus(SceneObjectType troopType)
        {
            var technologyBonus = GetTechnologiesBonus(troopType.Id);
            var allianceAchivementBonus = GetAllianceAchievementAttackBonus();
            var vipBonus = User.Vip.GetAttackBonus();
            var gemBonus = User.Gem.GetTroopsBonusAttack(troopType);
            var inventoryBonus = User.Inventory.GetAttackPowerBonus(troopType.Id);
            var effectBonus = User.Effect.GetAttackPowerBonus();
            var cityTechBonus = User.Alliance.City.Technology.GetAttackBonuses(troopType);

            var total = technologyBonus
                        + allianceAchivementBonus
                        + vipBonus
                        + gemBonus
                        + inventoryBonus
                        + effectBonus
                        + cityTechBonus;
            return total;
        }

        /// <summary>
        /// Averages full defender power (base plus that group's bonus) over every defence group
        /// listed on LevelInfos[0], while each group's base value comes from GetLevelInfo(1).
        /// Groups can differ because the gem bonus is looked up per group. An empty list gives 0 /
        /// 0, which is NaN in double arithmetic.
        /// </summary>
        public double GetAverageDefenderPower(SceneObjectType troopType)
        {
            List<DefenseItem> defenseGroups = troopType.TroopsInfo.LevelInfos[0].BattleParameters.Defense;
            double sum = 0;
            int count = defenseGroups.Count;
            for (int i = 0; i < count; ++i)
            {
                sum += GetDefenderPowerForGroup(troopType, defenseGroups[i].TroopsGroupId);
            }

            double average = sum / count;
            return average;
        }

        /// <summary>
        /// Uses the gem's average defence bonus instead of a per-group value; the other bonus
        /// sources are the same as for a single group.
        /// </summary>
        public double GetAverageDefenderPowerBonus(SceneObjectType troopType)
        {
            var gemBonus = User.Gem.GetTroopsBonusDefenceAverage(troopType);
            return GetDefenderPowerBonus(troopType, gemBonus);
        }

        public double GetDefenderPowerForGroup(SceneObjectType troopType, TroopsGroupId groupId)
        {
            var pureDefence = GetPureDefenderPowerForGroup(troopType, groupId);
            var bonus = GetDefenderPowerBonusForGroup(troopType, groupId);
            var total = (1 + bonus / 100) * pureDefence;
            return total;
        }

        public double GetDefenderPowerBonusForGroup(SceneObjectType troopType, TroopsGroupId groupId)
        {
            var gemBonus = User.Gem.GetTroopsBonusDefence(troopType, groupId);
            return GetDefenderPowerBonus(troopType, gemBonus);
        }

        /// <summary>
        /// Shared sum for the average and per-group defence bonuses; only the gem term differs
        /// between them, so it is passed in.
        /// </summary>
        private double GetDefenderPowerBonus(SceneObjectType troopType, double gemBonus)
        {
            var technologyBonus = GetTechnologiesBonus(troopType.Id);
            var allianceAchivementBonus = GetAllianceAchievementDefenceBonus();
            var vipBonus = User.Vip.GetDeffenseBonus();
            var inventoryBonus = User.Inventory.GetDefensePowerBonus(troopType.Id);
            var effectBonus = User.Effect.GetDefensePowerBonus();
            var cityTechBonus = User.Alliance.City.Technology.GetDefenceBonus(troopType);

            var total = technologyBonus
                        + allianceAchivementBonus
                        + vipBonus
                        + inventoryBonus
                        + effectBonus
                        + cityTechBonus
                        + gemBonus;
            return total;
        }

        public double GetReconPower(SceneObjectType troopType)
        {
            var pureAttackPower = GetPureReconPower(troopType);
            var bonus = GetReconPowerBonus(troopType);
            var total = (1 + bonus / 100) * pureAttackPower;

            return total;
        }

        /// <summary>
        /// Sums the same attack-side sources as GetAttackPowerBonus, so recon and attack bonuses
        /// are equal for a given type.
        /// </summary>
        public double GetReconPowerBonus(SceneObjectType troopType)
        {
            var technologyBonus = GetTechnologiesBonus(troopType.Id);
            var allianceAchivementBonus = GetAllianceAchievementAttackBonus();
            var vipBonus = User.Vip.GetAttackBonus();
            var gemBonus = User.Gem.GetTroopsBonusAttack(troopType);
            var inventoryBonus = User.Inventory.GetAttackPowerBonus(troopType.Id);
            var effectBonus = User.Effect.GetAttackPowerBonus();
            var cityTechBonus = User.Alliance.City.Technology.GetAttackBonuses(troopType);

            var total = technologyBonus
                        + allianceAchivementBonus
                        + vipBonus
                        + gemBonus
                        + inventoryBonus
                        + effectBonus
                        + cityTechBonus;

            return total;
        }

        public double GetSpeed(SceneObjectType troopType, bool isDynamicMine = false)
        {
            var pureSpeed = GetPureSpeed(troopType);
            var bonus = GetSpeedBonus(troopType, isDynamicMine);
            var total = (1 + bonus / 100) * pureSpeed;

            return total;
        }

        /// <summary>
        /// The flag only changes the VIP term: the dynamic-mine speed bonus when true, the regular
        /// speed bonus otherwise; the skill, effect and city terms stay the same.
        /// </summary>
        public double GetSpeedBonus(SceneObjectType troopType, bool isDynamicMine)
        {
            var skillBonus = User.Skills.GetTroopsSpeedBonus(troopType.Id);
            var vipBonus = isDynamicMine ? User.Vip.GetDynamicMineSpeedBonus() : User.Vip.GetSpeedBonus();
            var effectBonus = User.Effect.GetSpeedBonus();
            var cityBonus = User.Alliance.City.Technology.GetSpeedBonusPercent();

            var total = skillBonus + vipBonus + effectBonus + cityBonus;

            return total;
        }

        /// <summary>
        /// The bonus lowers consumption: with a bonus of 70, every resource is scaled by 1 - 70 /
        /// 100 = 0.3.
        /// </summary>
        public Resources GetConsumption(SceneObjectType troopType)
        {
            var pureConsumption = GetPureConsumption(troopType);
            var bonus = GetConsumptionBonus();

            var consumptionWithBonus = Resources.Scale(pureConsumption, (1 - bonus / 100));

            return consumptionWithBonus;
        }

        /// <summary>
        /// Experience and construction bonuses add directly. The boost and then the city technology
        /// each take their percentage of what remains below 100, so the total stays under 100 while
        /// every input lies between 0 and 100.
        /// </summary>
        public double GetConsumptionBonus()
        {
            double cityTechnologyBonus = User.Alliance.City.Technology.GetResourcesConsumptionBonusPercent();
            double humanResourceBonus = User.Experience.GetResourcesConsumptionBonus();
            double quarterPostBonus = GameData.ConstructionData.ConsumptionBonusPercent;
            var totalConstantBonus = humanResourceBonus + quarterPostBonus;
            double boostBonus = 0;
            // The boost counts only when the feature flag is on and the active boost is of type
            // ResourcesConsumptionMoney; otherwise boostBonus stays 0.
            if (AppModel.Settings.Features.ConsumptionBoostsEnabled)
            {
                var boost = GameData.ConstructionData.GetActiveConsumptionBonusBoost();
                boostBonus = boost == null || boost.TypeId != BoostTypeId.ResourcesConsumptionMoney
                                 ? 0
                                 : boost.BoostPercentage;
            }
            // Example: experience 10 plus construction 10 gives 20; a boost of 50 adds (100 - 20)
            // * 50 / 100 = 40 for 60; a city bonus of 25 then adds (100 - 60) * 25 / 100 = 10 for
            // 70. Because the boost runs first, the city bonus applies only to what is left after
            // it.
            totalConstantBonus += (100 - totalConstantBonus) * boostBonus / 100;
            totalConstantBonus += (100 - totalConstantBonus) * cityTechnologyBonus / 100;

            return totalConstantBonus;
        }

        public double GetResourcesCapacity(SceneObjectType troopType)
        {
            var pureCapacity = GetPureResourcesCapacity(troopType);
            var bonus = GetResourcesCapacityBonus();
            var total = (1 + bonus / 100) * pureCapacity;

            return total;
        }

        /// <summary>
        /// Only the VIP capacity bonus applies to carrying capacity.
        /// </summary>
        public double GetResourcesCapacityBonus()
        {
            var vipResourcesCapacityBonus = User.Vip.GetCapacityBonus();
            var total = vipResourcesCapacityBonus;

            return total;
        }

        /// <summary>
        /// Each Pure method reads level 1 of the troop type and applies no bonus.
        /// </summary>
        public double GetPureAttackPower(SceneObjectType troopType)
        {
            TroopsLevelInfo levelInfo = troopType.TroopsInfo.GetLevelInfo(1);
            var attack = levelInfo.BattleParameters.Attack;

            return attack;
        }

        public double GetPureAverageDefenderPower(SceneObjectType troopType)
        {
            var average = troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.GetAverageDefence();
            return average;
        }

        public double GetPureDefenderPowerForGroup(SceneObjectType troopType, TroopsGroupId groupId)
        {
            double defence = troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.GetDefence(groupId);
            return defence;
        }

        /// <summary>
        /// Reads the Defense value of the fourth entry in the defence list, so a type with fewer
        /// than four entries throws ArgumentOutOfRangeException.
        /// </summary>
        public double GetPureReconPower(SceneObjectType troopType)
        {
            TroopsLevelInfo levelInfo = troopType.TroopsInfo.GetLevelInfo(1);
            var surveillance = levelInfo.BattleParameters.Defense[3].Defense;

            return surveillance;
        }

        public double GetPureSpeed(SceneObjectType troopType)
        {
            var speed = troopType.TroopsInfo.GetLevelInfo(1).Speed;
            
            return speed;
        }

        public Resources GetPureConsumption(SceneObjectType troopType)
        {
            var consumption = troopType.TroopsInfo.GetLevelInfo(1).Resources;
            
            return consumption;
        }

        public double GetPureResourcesCapacity(SceneObjectType troopType)
        {
            double capacity = troopType.TroopsInfo.GetLevelInfo(1).ResourcesCapacity;
            
            return capacity;
        }

        /// <summary>
        /// Each achievement helper sums one field of the user's achievement bonus info through
        /// User.Stats.
        /// </summary>
        public double GetAllianceAchievementAntigenBonus()
        {
            var stats = User.Stats;
            return stats.GetAchievementBonusSum(bi => bi.AntigenBonus);
        }

        public double GetAllianceAchievementDefenceBonus()
        {
            var stats = User.Stats;
            return stats.GetAchievementBonusSum(bi => bi.DefenseBonus);
        }

        public double GetAllianceAchievementAttackBonus()
        {
            var stats = User.Stats;
            return stats.GetAchievementBonusSum(bi => bi.AttackBonus);
        }

        /// <summary>
        /// Sums the bonus for typeId across researched technologies. Technologies at level 0, or at
        /// a level above the number of defined level infos, are skipped. A level info with no
        /// TroopsBonus map, or no entry for typeId, adds nothing. Example: two technologies giving
        /// 5 and 3 for the type yield 8.
        /// </summary>
        public int GetTechnologiesBonus(int typeId)
        {
            int sum = 0;
            foreach (var technologyObject in TechnologyCenter.ReasearchedTechnologies)
            {
                var level = technologyObject.Level;
                if (level == 0 || technologyObject.Type.TechnologyInfo.LevelInfos.Length < level)
                {
                    continue; 
                }
                var levelInfo = technologyObject.Type.TechnologyInfo.GetLevelInfo(level);
                int bonus;
                if (levelInfo.TroopsBonus != null && levelInfo.TroopsBonus.TryGetValue(typeId, out bonus))
                {
                    sum += bonus;
                }
            }
            return sum;
        }

        /// <summary>
        /// Returns false at once when money income is below 10 per hour. Otherwise it negates each
        /// bought type's level-1 consumption, multiplies its money by the count and sums the
        /// results as spending. The result is true only if income minus spending exceeds 10.
        /// Example: income 100 and a negated money value of 5 for 10 units give spending of 50, and
        /// 100 - 50 = 50 &gt; 10 is true.
        /// </summary>
        public bool CheckOperationIsSafe(Dictionary<int, long> buyObjects)
        {
            var moneyPerHour = User.Resources.ResourcesPerHour.Money;
            if (moneyPerHour < 10)
            {
                return false;
            }
            double moneyPerHourSpent = 0;
            foreach (var selectedObject in buyObjects)
            {
                int typeId = selectedObject.Key;
                long count = selectedObject.Value;
                SceneObjectType objectType = StaticData.GetObjectType(typeId);

                Resources consumption = Resources.Scale(GetPureConsumption(objectType), -1);

                moneyPerHourSpent += consumption.Money * count;
            }

            return (moneyPerHour - moneyPerHourSpent) > 10;
        }

        /// <summary>
        /// Picks the support list that matches the strategy's kind; any other kind gets null.
        /// </summary>
        private List<SupportItem> GetStrategySupportItems(SceneObjectType strategyType)
        {
            SupportParameters supportParameters = strategyType.TroopsInfo.SupportParameters;
            switch (strategyType.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    return supportParameters.Attack;
                case TroopsKindId.Defensive:
                    return supportParameters.Defense;
                case TroopsKindId.Recon:
                    return supportParameters.Intelligence;
            }
            return null;
        }

        /// <summary>
        /// Resolves each support item's troop type id to a static object type and drops ids with no
        /// type; returns null for kinds without a support list.
        /// </summary>
        public List<SceneObjectType> GetStrategySupportTypes(SceneObjectType strategyType)
        {
            List<SupportItem> supportItems = GetStrategySupportItems(strategyType);
            if (supportItems == null)
            {
                return null;
            }
            return supportItems.Select(a => StaticData.GetObjectType((int)a.TroopsTypeId)).Where(o => o != null).ToList();
        }

        /// <summary>
        /// Single throws InvalidOperationException if the kind's support list has no item, or more
        /// than one item, for troopsTypeId; kinds other than the three listed return 0.
        /// </summary>
        public double GetStrategySupportBonus(SceneObjectType strategyType, TroopsTypeId troopsTypeId)
        {
            SupportParameters supportParameters = strategyType.TroopsInfo.SupportParameters;
            switch (strategyType.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    return supportParameters.Attack.Single(a => a.TroopsTypeId == troopsTypeId).Bonus;
                case TroopsKindId.Defensive:
                    return supportParameters.Defense.Single(a => a.TroopsTypeId == troopsTypeId).Bonus;
                case TroopsKindId.Recon:
                    return supportParameters.Intelligence.Single(a => a.TroopsTypeId == troopsTypeId).Bonus;
            }
            return 0;
        }

        public double GetStrategyMaxBonus(SceneObjectType strategyType)
        {
            SupportParameters supportParameters = strategyType.TroopsInfo.SupportParameters;
            switch (strategyType.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    return supportParameters.MaxAttack;
                case TroopsKindId.Defensive:
                    return supportParameters.MaxDefence;
                case TroopsKindId.Recon:
                    return supportParameters.MaxIntelligence;
            }
            return 0;
        }

        /// <summary>
        /// Linear in count: a per-unit maximum of 4 with 3 strategy units gives 12.
        /// </summary>
        public double GetStrategyMaxBonus(SceneObjectType strategyType, long count)
        {
            double bonus = GetStrategyMaxBonus(strategyType);
            return bonus * count;
        }

        public long GetStrategyMaxCapacity(SceneObjectType strategyType, long count)
        {
            SupportParameters supportParameters = strategyType.TroopsInfo.SupportParameters;
            return supportParameters.Capacity * count;
        }

        /// <summary>
        /// Adds bonus times count for every support item whose type id is a key in the group; group
        /// entries that match no item contribute nothing. Example: items with bonuses 5 and 3 and
        /// group counts of 15 and 5 give 75 + 15 = 90.
        /// </summary>
        public double GetStrategyCurrentBonus(SceneObjectType strategyType, Dictionary<int, long> existingSupportGroup)
        {
            var currentBonus = 0.0;
            List<SupportItem> supportItems = GetStrategySupportItems(strategyType);
            foreach (var item in supportItems)
            {
                foreach (var supportTroop in existingSupportGroup)
                {
                    if ((int)item.TroopsTypeId == supportTroop.Key)
                    {
                        currentBonus += item.Bonus * supportTroop.Value;
                    }
                }
            }

            return currentBonus;
        }

        /// <summary>
        /// Fills capacity greedily, highest-bonus support items first. Each selected type adds its
        /// full count, or only what still fits under Capacity * strategyCount. Example: capacity 10
        /// and 2 strategies give a limit of 20; with 15 of a bonus-5 type and 10 of a bonus-3 type
        /// selected, the result is 15 and 5, and the loop returns once 20 is reached.
        /// Dictionary.Add throws if two support items share a type id.
        /// </summary>
        public Dictionary<int, long> GetStrategyExistingSupportGroup(SceneObjectType strategyType, Dictionary<int, long> selectedTroops, long strategyCount)
        {
            long currentCount = 0;
            Dictionary<int, long> existingSupportGroup = new Dictionary<int, long>();
            List<SupportItem> supportItems = GetStrategySupportItems(strategyType);
            long maxCount = strategyType.TroopsInfo.SupportParameters.Capacity*strategyCount;
            foreach (var item in supportItems.OrderByDescending(i=>i.Bonus))
            {
                long typeCount;
                if (!selectedTroops.TryGetValue((int)item.TroopsTypeId, out typeCount)) continue;
                long countToAdd = (currentCount + typeCount <= maxCount) ? typeCount : (maxCount - currentCount);
                currentCount += countToAdd;
                existingSupportGroup.Add((int)item.TroopsTypeId, countToAdd);
                if (currentCount == maxCount)
                {
                    return existingSupportGroup;
                }
            }
            return existingSupportGroup;
        }

        /// <summary>
        /// Sums level-1 consumption times count for each troop type, skipping types whose level
        /// info has no Resources; no consumption bonus is applied.
        /// </summary>
        public Resources GetPureTroopsConsumption(Troops.Troops troops)
        {
            var consumption = new Resources();
            foreach (var pair in troops.CountByType)
            {
                SceneObjectType objectType = StaticData.GetObjectType(pair.Key);
                long count = pair.Value;
                var levelInfoConsumption = GetPureConsumption(objectType);
                if (levelInfoConsumption != null)
                {
                    consumption.Add(Resources.Scale(levelInfoConsumption, count));
                }
            }
            return consumption;
        }

        /// <summary>
        /// Adds base capacity times count for types of the given kind, or for every type when
        /// kindId is TroopsKindId.All. It then applies the VIP bonus once to the total, which gives
        /// the same result as applying it to each type.
        /// </summary>
        public double GetTroopsResourcesCapacity(Troops.Troops troops, TroopsKindId kindId)
        {
            double capacity = 0;
            foreach (var pair in troops.CountByType)
            {
                SceneObjectType objectType = StaticData.GetObjectType(pair.Key);
                long count = pair.Value;
                if (kindId == TroopsKindId.All || objectType.TroopsInfo.KindId == kindId)
                {
                    capacity += GetPureResourcesCapacity(objectType) * count;
                }
            }
            var vipBonus = GetResourcesCapacityBonus();
            capacity *= 1 + vipBonus / 100;

            return capacity;
        }

        /// <summary>
        /// Each read of Losses or FreeLosses runs the filter again, so only unexpired, non-empty
        /// entries count, and a null result is skipped. The total is the sum of Capacity() over
        /// each entry's Losses.
        /// </summary>
        public long GetTotalTroopsLossesCount()
        {
            long lossCounter = 0;
            if (Losses != null)
            {
                foreach (var loss in Losses)
                {
                    lossCounter += loss.Losses.Capacity();
                }
            }
            if (FreeLosses != null)
            {
                foreach (var loss in FreeLosses)
                {
                    lossCounter += loss.Losses.Capacity();
                }
            }
            return lossCounter;
        }

        /// <summary>
        /// Uses the first hospital building in the user's sector and the level info for its current
        /// level. Returns 0 if there is no hospital, no level info, or no attack percentage set.
        /// </summary>
        public double GetFreeRessurectionPercentAttack()
        {
            var buildings = User.Sector.Buildings;
            var building = buildings.FirstOrDefault(b => b.TypeId == BuildingTypeId.BuildingIdHospital);
            if (building == null)
            {
                return 0;
            }
            var levelInfo = building.Type.BuildingInfo.GetLevelInfo(building.Level);
            if (levelInfo == null)
            {
                return 0;
            }
            return (!levelInfo.FreeLossesResurrectionPercentAttack.HasValue) ? 0 : levelInfo.FreeLossesResurrectionPercentAttack.Value;
        }

        /// <summary>
        /// Same lookup as the attack variant, reading the defence percentage instead.
        /// </summary>
        public double GetFreeRessurectionPercentDefense()
        {
            var buildings = User.Sector.Buildings;
            var building = buildings.FirstOrDefault(b => b.TypeId == BuildingTypeId.BuildingIdHospital);
            if (building == null)
            {
                return 0;
            }
            var levelInfo = building.Type.BuildingInfo.GetLevelInfo(building.Level);
            if (levelInfo == null)
            {
                return 0;
            }
            return (!levelInfo.FreeLossesResurrectionPercentDefence.HasValue) ? 0 : levelInfo.FreeLossesResurrectionPercentDefence.Value;
        }

        /// <summary>
        /// Combines the two methods above: forAttack selects the attack percentage, otherwise the
        /// defence one, with the same fallbacks to 0.
        /// </summary>
        public double GetFreeRessurectionPercent(bool forAttack = true)
        {
            var buildings = User.Sector.Buildings;
            var building = buildings.FirstOrDefault(b => b.TypeId == BuildingTypeId.BuildingIdHospital);
            if (building == null)
            {
                return 0;
            }
            var levelInfo = building.Type.BuildingInfo.GetLevelInfo(building.Level);
            if (levelInfo == null)
            {
                return 0;
            }
            var res = forAttack ? levelInfo.FreeLossesResurrectionPercentAttack : levelInfo.FreeLossesResurrectionPercentDefence;
            return (!res.HasValue) ? 0 : res.Value;
        }

        /// <summary>
        /// Maps each group and its "2" counterpart to the same level, from 2 for infantry up to 5
        /// for aerospace; any other group id throws ArgumentOutOfRangeException.
        /// </summary>
        public int GetRequiredLevelForMutation(TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    return 2;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    return 3;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    return 4;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException("groupId");
            }
        }

        /// <summary>
        /// Turns both percentage bonuses into fractions and subtracts them from 1. It multiplies
        /// the result by the first level's antigen and the count, then rounds down. Example:
        /// antigen 7, alliance bonus 10, experience bonus 0 and count 3 give 7 * 0.9 * 3 = 18.9,
        /// floored to 18. Bonuses that add up to more than 100 make the result negative.
        /// </summary>
        public double TroopsToAntigenWithBonuses(int typeId, long count)
        {
            double allianceAchievementBonus = GetAllianceAchievementAntigenBonus() * 0.01;
            double humanResourcesBonus = User.Experience.GetMutationCostBonus() * 0.01;
            var objectType = StaticData.GetObjectType(typeId);
            double basicAntigen = objectType.TroopsInfo.LevelInfos[0].Antigen;
            basicAntigen = Math.Floor(basicAntigen * (1 - allianceAchievementBonus - humanResourcesBonus) * count);
            return basicAntigen;
        }
    }
}
