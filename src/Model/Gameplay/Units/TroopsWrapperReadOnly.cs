/*
 * Computes read-only troop figures for one player from their stored troop data, researched
 * technologies and the static troop types. It covers unexpired losses, attack, defence, recon,
 * speed and carrying capacity with percentage bonuses, upkeep checks before buying units, support
 * strategy bonuses, allied troops in the player's sector and troop quest progress. The constructor
 * captures the troop data and technology center, and the user wrapper supplies the bonus sources
 * (Vip, Stats, Gem, Inventory, Effect, Skills, Alliance) and the current time. Some methods read
 * UserReadContext.Current and StaticData directly instead of the captured state. Bonuses are
 * summed as percentages and applied as base × (1 + sum / 100).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Controls;
using QuestCompletion = Assets.Model.Base.Gameplay.Quests.Completions.QuestCompletion;
using TechnologyCenter = Assets.Model.Base.Gameplay.Technologies.TechnologyCenter;

namespace Assets.Model.Gameplay.Units
{
    /// <summary>
    /// Abstract base for a player's troops; it holds the troop data and technology center used by
    /// every bonus and loss query below.
    /// </summary>
    public abstract class TroopsWrapperReadOnly
    {
        /// <summary>
        /// Event named for troop changes; nothing in this class raises it.
        /// </summary>
        public UserEvent<Troops.Troops> OnTroopsChanged = new UserEvent<Troops.Troops>("Troops.OnTroopsChanged");
        /// <summary>
        /// Event named for loss list changes; nothing in this class raises it.
        /// </summary>
        public UserEvent OnLossesChanged = new UserEvent("Troops.OnLoosesChanged");
        /// <summary>
        /// Shared logger; GetResourceCapacity uses it to warn about troop types that have no usable
        /// level data.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Source of the troop counts, missile storage and both loss lists.
        /// </summary>
        protected UserTroopsData TroopsData;
        /// <summary>
        /// Supplies the researched technologies whose per-type TroopsBonus entries are summed by
        /// GetTroopsBonus and GetTechnologiesBonus.
        /// </summary>
        protected TechnologyCenter TechnologyCenter;
        /// <summary>
        /// Wrapper that gives access to normalized time, stats, VIP, gems, inventory, effects,
        /// skills, experience, sector and alliance data.
        /// </summary>
        protected UserWrapper User;

        /// <summary>
        /// Built once in the constructor; its Orders list is used for quest progress lookups.
        /// </summary>
        public TroopsFactoryWrapperReadOnly Factory { get; private set; }

        protected TroopsWrapperReadOnly(User user, UserWrapper wrapper)
        {
            // The troop data and technology center are taken from the user's game data at
            // construction time, so later queries read these captured objects.
            TroopsData = user.GameData.TroopsData.MustBeUpdatable();
            TechnologyCenter = user.GameData.TechnologyCenter.MustBeUpdatable();
            User = wrapper;
            // The factory is created from the raw user object, not from the wrapper passed
            // alongside it.
            Factory = new TroopsFactoryWrapper(user);
        }

        public Troops.Troops Get()
        {
            return TroopsData.Troops;
        }

        public Troops.Troops MissileStorage
        {
            get { return TroopsData.MissileStorage; }
        }

        /// <summary>
        /// Unfiltered stored list, including expired and empty entries; Losses applies the filter.
        /// </summary>
        public List<TroopsLosses> RawLosses
        {
            get { return TroopsData.TroopsLosses; }
        }

        public List<TroopsLosses> RawFreeLosses
        {
            get { return TroopsData.FreeTroopsLosses; }
        }

        /// <summary>
        /// Rebuilt on every read, so each access filters the stored list again and returns a new
        /// list, or null.
        /// </summary>
        public List<TroopsLosses> Losses
        {
            get { return GetLosses(TroopsData.TroopsLosses); }
        }

        public List<TroopsLosses> FreeLosses
        {
            get { return GetLosses(TroopsData.FreeTroopsLosses); }
        }

        /// <summary>
        /// Keeps only entries whose expiration date is later than the normalized current time and
        /// whose Losses are non-empty. Returns null, never an empty list, when the input is null or
        /// empty or when no entry passes the filter, so callers must check for null.
        /// </summary>
        private List<TroopsLosses> GetLosses(List<TroopsLosses> losses)
        {
            if (losses == null || losses.Count == 0)
            {
                return null;
            }

            List<TroopsLosses> lossesList = null;
            // The comparison is strict: an entry whose expiration equals the current time is
            // already dropped.
            foreach (var resurrection in losses.Where(l =>
                                             User.Normalization.Time < l.ExpirationDate && !l.Losses.IsEmpty))
            {
                // The list is created lazily, so a result with no entries stays null.
                if (lossesList == null)
                {
                    lossesList = new List<TroopsLosses>();
                }

                // Adds the Clone() result of each entry instead of the stored object.
                lossesList.Add(resurrection.Clone());
            }

            return lossesList;
        }

        /// <summary>
        /// Formats attack for display. A mutant type, when given, supplies the base attack number,
        /// while the bonus lookup still uses the regular type's Id through GetAttackPower.
        /// </summary>
        public string GetAttackString(UserReadContext user, SceneObjectType regularType, TroopsOwnerType troopsOwnerType = TroopsOwnerType.Own, bool round = false, SceneObjectType mutantType = null)
        {
            var troopType = mutantType ?? regularType;
            // Base attack always comes from level 1 of the chosen type.
            double attack = troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.Attack;
            double attackWithBonus = GetAttackPower(user, regularType, attack);
            // Only the player's own troops show the bonus breakdown. For other owners the bonus is
            // not shown; the text is the rounded base followed by " + ??", e.g. base 47.6 gives
            // "48 + ??".
            return troopsOwnerType == TroopsOwnerType.Own ? GetString(attack, attackWithBonus, round) : string.Format("{0} + ??", Math.Round(attack));
        }
        /// <summary>
        /// Same breakdown format as attack, using the average over all defence entries and the
        /// defence bonus sources.
        /// </summary>
        public string GetDefenderString(UserReadContext user, SceneObjectType troopType, bool round = false)
        {
            double defense = troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.GetAverageDefence();
            double defenseWithBonus = GetDefenderPower(user, troopType);
            return GetString(defense, defenseWithBonus, round);
        }
        /// <summary>
        /// Reads the fourth entry of the Defense list (index 3) at level 1 as the recon value and
        /// shows it rounded without bonuses. The owner type parameter has no effect here. Throws if
        /// the list has fewer than four entries.
        /// </summary>
        public string GetReconString(SceneObjectType regularType, TroopsOwnerType troopsOwnerType, bool round = false, SceneObjectType mutantType = null)
        {
            var troopType = mutantType ?? regularType;
            double recon = troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.Defense[3].Defense;
            return string.Format("{0}", Math.Round(recon));
        }
        /// <summary>
        /// Builds "total (base + bonus)". When the bonus is under 1, rounding is turned off so
        /// small bonuses are not shown as 0. When the two values differ by less than 0.0001, only
        /// the value is printed with two decimals in invariant culture. Example: base 10, with
        /// bonus 13.6, round true gives "14 (10 + 4)"; round false gives "13.6 (10 + 3.6)".
        /// </summary>
        private string GetString(double baseValue, double valueWithBonus, bool round)
        {
            double delta = Math.Abs(valueWithBonus - baseValue);
            if (delta < 1)
            {
                round = false;
            }
            // The breakdown branch goes through string.Format with the current culture, while the
            // single-value branch uses the invariant culture, so decimal separators may differ
            // between the two forms.
            return delta < 0.0001
                       ? Math.Round(valueWithBonus, 2).ToString(CultureInfo.InvariantCulture)
                       : string.Format("{0} ({1} + {2})", Math.Round(valueWithBonus, round ? 0 : 2),
                                       Math.Round(baseValue, round ? 0 : 2), Math.Round(valueWithBonus - baseValue, round ? 0 : 2));
        }
        /// <summary>
        /// Boost sources are technologies for this type Id, alliance achievement attack bonus and
        /// VIP attack bonus, all percentages. Example: attack 50 with bonuses 10 + 5 + 5 = 20 gives
        /// 50 + 0.2 × 50 = 60. The optional attack argument replaces the type's level-1 attack as
        /// the base.
        /// </summary>
        public double GetAttackPower(UserReadContext user, SceneObjectType troopType, double? attack = null)
        {
            var techAtkForType = attack ?? troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.Attack;
            var vipAtkBonus = user.Vip.GetAttackBonus();
            var totalBonus = GetTroopsBonus(troopType.Id) + GetAllianceAchievementAttackBonus() + vipAtkBonus;

            // The sum of the int technology bonus and the double bonuses is a double, so the
            // division by 100 is fractional.
            techAtkForType += (totalBonus/100) * techAtkForType;

            return techAtkForType;
        }
        /// <summary>
        /// Defence counterpart of GetAttackPower, using the average defence over all groups as the
        /// base and the defence variants of the alliance and VIP bonuses.
        /// </summary>
        public double GetDefenderPower(UserReadContext user, SceneObjectType troopType)
        {
            var techDefForType = troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.GetAverageDefence();
            var vipDefBonus = user.Vip.GetDeffenseBonus();
            var totalBonus = GetTroopsBonus(troopType.Id) + GetAllianceAchievementDefenceBonus() + vipDefBonus;

            techDefForType += (totalBonus / 100) * techDefForType;

            return techDefForType;
        }
        /// <summary>
        /// Returns the same fourth Defense entry at level 1 that GetReconString displays, with no
        /// bonus.
        /// </summary>
        public double GetIntelligencePower(SceneObjectType troopType)
        {
            return troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.Defense[3].Defense;
        }
        /// <summary>
        /// Each of these three sums a single field of the alliance achievement bonus info through
        /// User.Stats.
        /// </summary>
        public double GetAllianceAchievementAntigenBonus()
        {
            return User.Stats.GetAchievementBonusSum(bi => bi.AntigenBonus);
        }
        public double GetAllianceAchievementDefenceBonus()
        {
            return User.Stats.GetAchievementBonusSum(bi => bi.DefenseBonus);
        }
        public double GetAllianceAchievementAttackBonus()
        {
            return User.Stats.GetAchievementBonusSum(bi => bi.AttackBonus);
        }
        /// <summary>
        /// Applies only the technology bonus for the type; VIP and alliance bonuses are not added
        /// for recon. Example: recon 40 with technology bonus 25 gives 40 + 0.25 × 40 = 50. The
        /// division by 100f is done in float before the result is widened to double.
        /// </summary>
        public double GetReconPower(SceneObjectType troopType, double? recon = null)
        {
            double recIntforType = recon == null ?  troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.Defense[3].Defense : recon.Value ;
            var totalBonus = GetTroopsBonus(troopType.Id);
            recIntforType += (totalBonus / 100f) * recIntforType;

            return recIntforType;
        }
        
        /// <summary>
        /// Adds up the TroopsBonus entry for typeId across all researched technologies at their
        /// current level. Technologies at level 0, levels beyond the defined level list, and levels
        /// whose TroopsBonus is null or lacks this type contribute nothing.
        /// </summary>
        public int GetTroopsBonus(int typeId)
        {
            int totalTroopsBonus = 0;
            foreach (var tech in TechnologyCenter.ReasearchedTechnologies)
            {
                var level = tech.Level;
                // The length check keeps GetLevelInfo from being asked for a level that has no
                // defined data.
                if (level == 0 || tech.Type.TechnologyInfo.LevelInfos.Length < level)
                {
                    continue;
                }
                var technologyLevelInfo = tech.Type.TechnologyInfo.GetLevelInfo(level);
                int troopsBonus;
                if (technologyLevelInfo.TroopsBonus != null && technologyLevelInfo.TroopsBonus.TryGetValue(typeId, out troopsBonus))
                {
                    totalTroopsBonus += troopsBonus;
                }
            }

            return totalTroopsBonus;
        }

        /// <summary>
        /// Checks that hourly money income still stays above 10 after adding the upkeep of the
        /// units to buy. Income below 10 fails at once. Unit upkeep is stored as a negative Money
        /// value, so it is negated. Example: income 100, buying 5 units with Money −3 each needs
        /// 15, and 100 − 15 = 85 &gt; 10 gives true.
        /// </summary>
        public bool CheckOperationIsSafe(Dictionary<int, long> buyObjects)
        {
            var user = UserReadContext.Current;
            double money = user.Resources.ResourcesPerHour.Money;
            if (money < 10.0)
            {
                return false;
            }
            double neededMoney = 0.0;
            foreach (var selectedObject in buyObjects)
            {
                int typeId = selectedObject.Key;
                long count = selectedObject.Value;
                SceneObjectType objectType = Assets.Model.Gameplay.Static.StaticData.GetObjectType(typeId);
                // Every key must map to a static type with troop level 1 data; no null checks are
                // made here.
                double consumption = -1.0 * objectType.TroopsInfo.GetLevelInfo(1).Resources.Money;
                neededMoney += consumption * count;
            }
            // The margin is strict: a remainder of exactly 10 fails.
            return money - neededMoney > 10.0;
        }

        /// <summary>
        /// Boost variant: income must stay above StaticData.Current.MinimalMoneyBalance after the
        /// upkeep of both the new units and all pending factory orders. It has no fixed 10
        /// threshold, and a configured minimum of 0 makes it return true at once, without any
        /// comparison.
        /// </summary>
        public bool CheckOperationIsSafeForBoost(Dictionary<int, int> buyObjects)
        {
            var user = UserReadContext.Current;
            double money = user.Resources.ResourcesPerHour.Money;
            double neededMoney = 0.0;
            foreach (var selectedObject in buyObjects)
            {
                int typeId = selectedObject.Key;
                int count = selectedObject.Value;
                SceneObjectType objectType = Assets.Model.Gameplay.Static.StaticData.GetObjectType(typeId);
                double consumption = -1.0 * objectType.TroopsInfo.GetLevelInfo(1).Resources.Money;
                neededMoney += consumption * count;
            }

            double total = 0.0;
            // Pending orders count toward upkeep too, scaled by PendingCount; orders whose type
            // has no TroopsInfo are skipped.
            foreach (TroopsOrder troopsOrder in user.Troops.Factory.Orders)
            {
                SceneObjectType objectType = StaticData.GetObjectType(troopsOrder.TypeId);
                if (objectType.TroopsInfo != null)
                {
                    Resources res = objectType.TroopsInfo.GetLevelInfo(1).Resources;
                    total += -1.0 * res.Money * troopsOrder.PendingCount;
                }
            }
            // Example: income 200, new units need 50, pending orders need 30, minimum 100: 200 −
            // 50 − 30 = 120 > 100 gives true.
            return StaticData.Current.MinimalMoneyBalance == 0 || money - neededMoney - total > StaticData.Current.MinimalMoneyBalance;
        }

        /// <summary>
        /// Picks the support list matching the strategy's kind: attack, defence or intelligence.
        /// Any other kind returns null.
        /// </summary>
        public List<SupportItem> GetSupportItemsList(SceneObjectType sceneObjectType)
        {
            var supSetups = sceneObjectType.TroopsInfo.SupportParameters;
            switch (sceneObjectType.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    return supSetups.Attack;
                case TroopsKindId.Defensive:
                    return supSetups.Defense;
                case TroopsKindId.Recon:
                    return supSetups.Intelligence;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps each support item to its static scene object type for the strategy's kind, dropping
        /// ids with no static type. Other kinds return null rather than an empty list.
        /// </summary>
        public List<SceneObjectType> GetSupportObjectTypesList(SceneObjectType sceneObjectType)
        {
            var supSetups = sceneObjectType.TroopsInfo.SupportParameters;
            switch (sceneObjectType.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    return supSetups.Attack.Select(a =>
                        {
                            var sot = StaticData.GetObjectType((int) a.TroopsTypeId);
                            return sot;
                        })
                        .Where(o => o != null)
                        .ToList();
                case TroopsKindId.Defensive:
                    return supSetups.Defense.Select(a =>
                    {
                        var sot = StaticData.GetObjectType((int)a.TroopsTypeId);
                        return sot;
                    })
                        .Where(o => o != null)
                        .ToList();
                case TroopsKindId.Recon:
                    return supSetups.Intelligence.Select(a =>
                    {
                        var sot = StaticData.GetObjectType((int)a.TroopsTypeId);
                        return sot;
                    })
                        .Where(o => o != null)
                        .ToList();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the bonus of the one support item with the given type in the list for the
        /// strategy's kind. Single throws unless exactly one item matches. Other kinds return 0.
        /// </summary>
        public double GetSupportObjectBonus(SceneObjectType sceneObjectType, TroopsTypeId troopsTypeId)
        {
            var supSetups = sceneObjectType.TroopsInfo.SupportParameters;
            switch (sceneObjectType.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    return supSetups.Attack.Single(
                        a => a.TroopsTypeId == troopsTypeId).Bonus;
                case TroopsKindId.Defensive:
                    return supSetups.Defense.Single(
                        a => a.TroopsTypeId == troopsTypeId).Bonus;
                case TroopsKindId.Recon:
                    return supSetups.Intelligence.Single(
                        a => a.TroopsTypeId == troopsTypeId).Bonus;
                default:
                    return 0;
            }
        }

        //Макс бонус конкретного юнита со стратегией (с информацией о вместимости стратегии)
        public double GetStrategyBonus(SceneObjectType sceneObjectType)
        {
            // Reads the kind-specific maximum from the support parameters; kinds other than
            // attacking, defensive and recon give 0.
            var supSetups = sceneObjectType.TroopsInfo.SupportParameters;
            switch (sceneObjectType.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    return supSetups.MaxAttack;
                case TroopsKindId.Defensive:
                    return supSetups.MaxDefence;
                case TroopsKindId.Recon:
                    return supSetups.MaxIntelligence;
                default:
                    return 0;
            }
        }

        //Макс бонус конкретного юнита со стратегией с учетом вместимости
        public double GetStrategyGroupMaxBonus(SceneObjectType sceneObjectType, long count)
        {
            //max supBonus with our strategyCount
            return GetStrategyBonus(sceneObjectType) * count;
        }

        //Вместимость стратегии
        public long GetMaxCapacity(SceneObjectType sceneObjectType, long count)
        {
            // Capacity is per strategy unit, so for example capacity 10 with 3 strategy units
            // allows 30 support troops.
            return sceneObjectType.TroopsInfo.SupportParameters.Capacity * count;
        }

        //бонус, который отображается в подсказке
        public double GetCurrBonus(SceneObjectType sceneObjectType, Dictionary<int, long> existingSupportGroup)
        {
            // Each support item whose type appears in the group adds Bonus × count. Example: item
            // bonus 0.5 for type 7 with group {7: 20} gives 10. Throws if the strategy kind has no
            // support list, because GetSupportItemsList returns null.
            double realSupportBonus = 0;
            var supItems = GetSupportItemsList(sceneObjectType);

            foreach (var item in supItems) //all support objects that we need for strategy
            {
                foreach (var existingSupportItem in existingSupportGroup)
                {
                    if(existingSupportItem.Key == (int)item.TroopsTypeId)
                    {
                        //if needed support object is present on the sector
                        realSupportBonus += item.Bonus * existingSupportItem.Value;
                    }
                }
            }

            return realSupportBonus;
        }

        //расчет существующей группы поддержки, применительно к конкретной стратегии
        public Dictionary<int, long> GetExistingSupportGroup(SceneObjectType sceneObjectType, 
            Dictionary<int, long> allKingIdSupportTroops, long strategyCount)
        {
            // Fills the support group in the order of the strategy's support list, taking each
            // present type's count until capacity × strategyCount is reached. Example: capacity
            // 10, 2 strategies gives a limit of 20; type A present 15 is taken whole, type B
            // present 8 has only 5 taken, and the method returns at once.
            long summ = 0;
            var dict = new Dictionary<int, long>();

            var supItems = GetSupportItemsList(sceneObjectType);
            long maxCapacity = sceneObjectType.TroopsInfo.SupportParameters.Capacity * strategyCount;

            foreach (var item in supItems) //all support objects that we need for strategy
            {
                foreach (var existingSupportItem in allKingIdSupportTroops)
                {
                    if (existingSupportItem.Key != (int)item.TroopsTypeId)
                    {
                        continue;
                    }
                    //if needed support object is present on the sector
                    long realCount = 0;
                    long temp = summ + existingSupportItem.Value;
                    // When adding the whole count would pass the limit, only the remaining room is
                    // taken, so the running sum never exceeds maxCapacity.
                    realCount = temp > maxCapacity ? maxCapacity - summ : existingSupportItem.Value;
                    summ += realCount;

                    // A zero count can be added: with a limit of 0 the first matching type is
                    // added with 0 and the method returns right away.
                    dict.Add(existingSupportItem.Key, realCount);

                    // Stops as soon as the limit is reached exactly; later support types are left
                    // out of the result.
                    if (summ == maxCapacity)
                    {
                        return dict;
                    }
                }
            }

            return dict;
        }

        public double GetTroopsConsumption(Troops.Troops troops)
        {
            // The normalization event computes the total resources of these troops; Money is
            // negated after rounding to two decimals, so upkeep stored as −12.3456 is returned as
            // 12.35.
            var totalResources = Normalization.NEventBase.CalculateTroopsResources(UserReadContext.Current, troops);

            return -Math.Round(totalResources.Money, 2);
        }

        /// <summary>
        /// Sums level-1 carrying capacity × count for each type, then adds the VIP capacity
        /// percentage once to the total. Example: 10 units of capacity 50 give 500; a 20% VIP bonus
        /// adds 100 for 600.
        /// </summary>
        public double GetResourceCapacity(Troops.Troops troops)
        {
            double totalResourcesCapacity = 0;
            foreach (var typeCount in troops.CountByType)
            {
                SceneObjectType objectType = Assets.Model.Gameplay.Static.StaticData.GetObjectType(typeCount.Key);
                long count = typeCount.Value;
                // Types without TroopsInfo or without level data are logged and add nothing
                // instead of stopping the sum.
                if (!(objectType.TroopsInfo == null) && objectType.TroopsInfo.LevelInfos != null &&
                    objectType.TroopsInfo.LevelInfos.Length != 0)
                {
                    totalResourcesCapacity += objectType.TroopsInfo.GetLevelInfo(1).ResourcesCapacity*count;
                    continue;
                }
                Log.WarnFormat("Troop type (id = {0}) has wrong parameters!", typeCount.Key);
            }

            var resourcesCapacityBonus = User.Vip.GetCapacityBonus() / 100 * totalResourcesCapacity;

            var resultCapacity = totalResourcesCapacity + resourcesCapacityBonus;

            return resultCapacity;
        }

        /// <summary>
        /// Treats the level-0 Speed as time to a sector and shortens it by the raid or normal VIP
        /// speed percentage. Example: 600 with a 10% bonus gives 600 − 60 = 540. GetSpeed, by
        /// contrast, scales the same base value up by its bonus.
        /// </summary>
        public double GetTroopSpeed(SceneObjectType sot, bool needRaidBonus)
        {
            var timeToSector = sot.TroopsInfo.LevelInfos[0].Speed;
            var bonus = needRaidBonus ? User.Vip.GetRaidSpeedBonus() : User.Vip.GetSpeedBonus();
            return timeToSector - timeToSector * bonus / 100;
        }

        public double GetPureSpeed(SceneObjectType sot)
        {
            return sot.TroopsInfo.LevelInfos[0].Speed;
        }

        /// <summary>
        /// Sums Losses.Capacity() over unexpired, non-empty entries of both loss lists; each
        /// property is read twice, so the filtering runs twice per list.
        /// </summary>
        public long GetTotalTroopsLossesCount()
        {
            long totalCount = 0;

            // Losses and FreeLosses return null when there are no current entries, hence the null
            // checks.
            if (Losses != null)
            {
                foreach (var losses in Losses)
                {
                    totalCount += losses.Losses.Capacity();
                }
            }

            if (FreeLosses != null)
            {
                foreach (var losses in FreeLosses)
                {
                    totalCount += losses.Losses.Capacity();
                }
            }

            return totalCount;
        }

        /// <summary>
        /// Finds the first hospital building in the player's sector and returns its level's free
        /// loss resurrection percentage. It returns 0 when there is no hospital, no level info, or
        /// no value is set.
        /// </summary>
        public double GetFreeRessurectionPercent()
        {
            var hospital = User.Sector.Buildings.FirstOrDefault(b => b.TypeId == BuildingTypeId.BuildingIdHospital);
            if (hospital == null)
            {
                return 0;
            }
            var levelInfo = hospital.Type.BuildingInfo.GetLevelInfo(hospital.Level);
            if (levelInfo == null)
            {
                return 0;
            }
            return levelInfo.FreeLossesResurrectionPercent.HasValue ? levelInfo.FreeLossesResurrectionPercent.Value : 0;
        }

        /// <summary>
        /// Both ids in each pair map to the same level, 2 through 5; any other group id throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int GetRequiredLevelForMutation(TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    return 2; //Lvl. Пехота
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    return 3; //Lvl. Легкая броня
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    return 4; //Lvl. Тяжелая броня
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    return 5; //Lvl. Ракетчики
                default:
                    throw new ArgumentOutOfRangeException("groupId");
            }
        }

        /// <summary>
        /// Each count is cast to int before summing, and the total is returned as an int.
        /// </summary>
        public int GetTroopsAmount(Dictionary<int, long> troops)
        {
            return troops.Sum(troop => (int) troop.Value);
        }

        /// <summary>
        /// Collects, per allied owner, the counts of their troops of the given kind stationed in
        /// this player's sector. A player outside an alliance gets an empty dictionary. Units whose
        /// owner is no longer found in the alliance membership are skipped.
        /// </summary>
        public Dictionary<long, Troops.Troops> GetAllianceTroopsInMySector(TroopsKindId kindId)
        {
            var user = UserReadContext.Current;
            var alliansesTroopsInMySector = new Dictionary<long, Troops.Troops>();
            if (!user.Alliance.UserInAlliance)
            {
                return alliansesTroopsInMySector;
            }
            var alliansesUnits = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InThisSector,
                                                     UnitFilterOwnerId.Ally);
            foreach (Unit unit in alliansesUnits)
            {
                var member = user.Alliance.Membership.GetMember(unit.OwnerUserId);
                if (member == null)
                {
                    continue;
                }
                var troops = new Troops.Troops();
                // Despite its name, found is cleared when at least one troop type of the requested
                // kind is seen, and only units with such troops are added.
                bool found = true;
                foreach (var troopsInUnit in unit.TroopsPayload.Troops.CountByType)
                {
                    var objectType = StaticData.GetObjectType(troopsInUnit.Key);
                    if (objectType != null && objectType.TroopsInfo != null && objectType.TroopsInfo.KindId == kindId)
                    {
                        found = false;
                        troops.CountByType[troopsInUnit.Key] = unit.TroopsPayload.Troops.CountByType[troopsInUnit.Key];
                    }
                }
                if (!found)
                {
                    // Keyed by owner user id, so the result has one entry per owner and only that
                    // unit's matching troops.
                    alliansesTroopsInMySector.Add(unit.OwnerUserId, troops);
                }
            }
            return alliansesTroopsInMySector;
        }

        /// <summary>
        /// Reports quest progress for a troop quest in two modes. When more than one unit is
        /// required, progress is built / required and the text is "built / required". Otherwise it
        /// follows the matching factory order's construction progress and time left. All outputs
        /// start empty, and a completion without ByTroops leaves them so.
        /// </summary>
        public void GetTroopsQuestImplProgress(QuestCompletion completion, out float progress, out string description,out double? totalLeftSeconds)
        {
            progress = 0.0f;
            description = string.Empty;
            totalLeftSeconds = null;

            if (completion.ByTroops == null)
            {
                return;
            }

            var troopsCompletion = completion.ByTroops;
            if (troopsCompletion.CountRequired > 1)
            {
                // A negative CountBuilt marks the count as not yet computed; it is filled from the
                // current troops and written back onto the completion, so later calls reuse that
                // value rather than recounting.
                if (troopsCompletion.CountBuilt < 0)
                {
                    // With strict matching only the exact type counts; without strict matching the
                    // regular and gold variants are added together.
                    if (troopsCompletion.StrictTypeMatch)
                    {
                        troopsCompletion.CountBuilt = TroopsData.Troops.Get(troopsCompletion.TroopsTypeId);
                    }
                    else
                    {
                        troopsCompletion.CountBuilt = TroopsData.Troops.Get(troopsCompletion.TroopsTypeId.ToRegular()) +
                                                      TroopsData.Troops.Get(troopsCompletion.TroopsTypeId.ToGold());
                    }
                }
                // Float division, so for example 3 built of 10 required gives 0.3 and the text "3
                // / 10". Built counts above the requirement give progress above 1.
                progress = (float) troopsCompletion.CountBuilt/troopsCompletion.CountRequired;
                description = string.Format("{0} / {1}", troopsCompletion.CountBuilt, troopsCompletion.CountRequired);
            }
            else
            {
                var sceneObject = GetTroopQuestSceneObject(completion);
                if (sceneObject == null)
                {
                    return;
                }
                if (sceneObject.ConstructionInfo.Progress.HasValue)
                {
                    // The construction progress is stored as a percentage and divided by 100 here.
                    progress = sceneObject.ConstructionInfo.Progress.Value/100;
                }
                if (!sceneObject.ConstructionInfo.LeftTime.HasValue)
                {
                    return;
                }
                var leftTime = (TimeSpan) sceneObject.ConstructionInfo.LeftTime;
                // Time left of one second or less shows no text, but totalLeftSeconds is still set
                // from the same value.
                description = leftTime.TotalSeconds > 1
                                  ? DateFormatHelper.GetDateTimeString(leftTime, DateFormatModes.Full)
                                  : string.Empty;
                totalLeftSeconds = sceneObject.ConstructionInfo.LeftTime.Value.TotalSeconds;
            }
        }

        /// <summary>
        /// Returns the first factory order whose type id equals the quest's troop type, or null
        /// when there is no troop completion or no such order.
        /// </summary>
        public TroopsOrder GetTroopQuestSceneObject(QuestCompletion completion)
        {
            if (completion == null || completion.ByTroops == null)
            {
                return null;
            }

            var troops = Factory.Orders;
            return troops.FirstOrDefault(troop => troop.TypeId == (int) completion.ByTroops.TroopsTypeId);
        }

        /// <summary>
        /// Adds up the antigen cost of the troops: only types whose bonus-adjusted production is
        /// negative count, and their amounts are added as positive values. Example: entries giving
        /// −30 and +12 total 30.
        /// </summary>
        public double TroopsToAntigenNeeded(Troops.Troops troops)
        {
            double antigenNeeded = 0;
            foreach (var troopsEntry in troops.CountByType)
            {
                var attackAntigenProduction = TroopsToAntigenWithBonuses(troopsEntry.Key, troopsEntry.Value);
                if (attackAntigenProduction >= 0)
                {
                    // не нужно учитывать войска, которые не надо разрушать (размножаются!)
                    continue;
                }
                antigenNeeded += -attackAntigenProduction;
            }

            return antigenNeeded;
        }

        /// <summary>
        /// Scales the level-0 antigen value per unit by (1 − alliance bonus − experience bonus) and
        /// by count. The alliance percentage is divided by 100, while the experience mutation bonus
        /// is subtracted as it comes. Example: base −10, alliance 0, experience 0.5, count 5 gives
        /// −10 × 0.5 × 5 = −25.
        /// </summary>
        public double TroopsToAntigenWithBonuses(int typeId, long count)
        {
            double allianceBonus = GetAllianceAchievementAntigenBonus()*0.01;
            double experienceBonus = User.Experience.GetMutationBonus();
            var sot = StaticData.GetObjectType(typeId);
            double antigenProduction = sot.TroopsInfo.LevelInfos[0].Antigen;
            // Floor rounds toward negative infinity, so a negative result moves away from zero:
            // −12.5 becomes −13.
            antigenProduction = Math.Floor(antigenProduction*(1.0 - allianceBonus - experienceBonus)*count);
            return antigenProduction;
        }

        /// <summary>
        /// Overload with more bonus sources than the one taking a UserReadContext; pure level-1
        /// attack is scaled by the bonus sum from GetAttackPowerBonus. Example: pure 40 with a
        /// bonus of 50 gives 60.
        /// </summary>
        public double GetAttackPower(SceneObjectType troopType)
        {
            var pureAttack = GetPureAttackPower(troopType);
            double bonus = GetAttackPowerBonus(troopType);
            var total = (1 + bonus / 100) * pureAttack;

            return total;
        }

        /// <summary>
        /// Sums seven percentage sources: technologies, alliance achievements, VIP, gems for this
        /// type, inventory, active effects and alliance city technology.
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
        /// Averages the boosted defence over every defence group listed in the level-0 battle
        /// parameters; each group gets its own gem bonus through GetDefenderPowerForGroup.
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
        /// Scales the pure defence against one group by that group's bonus sum. Example: pure 30
        /// with a bonus of 20 gives 36.
        /// </summary>
        public double GetDefenderPowerForGroup(SceneObjectType troopType, TroopsGroupId groupId)
        {
            var pureDefence = GetPureDefenderPowerForGroup(troopType, groupId);
            var bonus = GetDefenderPowerBonusForGroup(troopType, groupId);
            var total = (1 + bonus / 100) * pureDefence;
            return total;
        }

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

        public Resources GetPureConsumption(SceneObjectType troopType)
        {
            var consumption = troopType.TroopsInfo.GetLevelInfo(1).Resources;
            
            return consumption;
        }

        public double GetPureDefenderPowerForGroup(SceneObjectType troopType, TroopsGroupId groupId)
        {
            double defence = troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.GetDefence(groupId);
            return defence;
        }

        public double GetPureReconPower(SceneObjectType troopType)
        {
            TroopsLevelInfo levelInfo = troopType.TroopsInfo.GetLevelInfo(1);
            var surveillance = levelInfo.BattleParameters.Defense[3].Defense;

            return surveillance;
        }

        public double GetPureResourcesCapacity(SceneObjectType troopType)
        {
            double capacity = troopType.TroopsInfo.GetLevelInfo(1).ResourcesCapacity;
            
            return capacity;
        }

        /// <summary>
        /// Sums level-1 resource upkeep scaled by count across all types; types whose level info
        /// has no resources are skipped.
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
        /// Only the VIP capacity bonus applies to a single unit's capacity.
        /// </summary>
        public double GetResourcesCapacity(SceneObjectType troopType)
        {
            var pureCapacity = GetPureResourcesCapacity(troopType);
            var bonus = GetResourcesCapacityBonus();
            var total = (1 + bonus / 100) * pureCapacity;

            return total;
        }

        /// <summary>
        /// Scales the level-0 speed value up by the speed bonus sum; isDynamicMine selects the
        /// dynamic mine VIP bonus in place of the normal one.
        /// </summary>
        public double GetSpeed(SceneObjectType troopType, bool isDynamicMine = false)
        {
            var pureSpeed = GetPureSpeed(troopType);
            var bonus = GetSpeedBonus(troopType, isDynamicMine);
            var total = (1 + bonus / 100) * pureSpeed;

            return total;
        }

        /// <summary>
        /// Same per-item Bonus × count sum as GetCurrBonus, using GetStrategySupportItems to pick
        /// the list.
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
        /// Like GetExistingSupportGroup but fills the capacity in descending bonus order, so the
        /// highest-bonus support types are taken first. Each type's count is looked up directly.
        /// Example: limit 20 with bonus 2 type present 15 and bonus 1 type present 10 takes 15 and
        /// then 5.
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
                // Takes the whole count while it fits; otherwise takes only the remaining room,
                // keeping currentCount at or under maxCount.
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
        /// The per-unit maximum times the number of strategy units, e.g. 5 × 4 = 20.
        /// </summary>
        public double GetStrategyMaxBonus(SceneObjectType strategyType, long count)
        {
            double bonus = GetStrategyMaxBonus(strategyType);
            return bonus * count;
        }

        /// <summary>
        /// Single throws unless the kind's support list holds exactly one item of the given type;
        /// kinds without a list give 0.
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

        /// <summary>
        /// Returns null for kinds without a support list, otherwise the matching static types with
        /// unknown ids dropped.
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
        /// Sums level-1 capacity × count for types of the given kind, or of every kind when kindId
        /// is All, then applies the VIP percentage once. Example: 300 with a 10% bonus gives 330.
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
        /// Looks up the gem defence bonus for this group and adds it to the shared defence bonus
        /// sources.
        /// </summary>
        public double GetDefenderPowerBonusForGroup(SceneObjectType troopType, TroopsGroupId groupId)
        {
            var gemBonus = User.Gem.GetTroopsBonusDefence(troopType, groupId);
            return GetDefenderPowerBonus(troopType, gemBonus);
        }

        public double GetResourcesCapacityBonus()
        {
            var vipResourcesCapacityBonus = User.Vip.GetCapacityBonus();
            var total = vipResourcesCapacityBonus;

            return total;
        }

        /// <summary>
        /// Sums four percentage sources: skills for this type, VIP (dynamic mine or normal), active
        /// effects and alliance city technology.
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
        /// Shared by the strategy methods; kinds other than attacking, defensive and recon give
        /// null.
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
        /// Adds the caller's gem bonus to technology, alliance achievement, VIP, inventory, effect
        /// and alliance city defence bonuses, all as percentages.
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

        /// <summary>
        /// Same level checks and per-type summation as GetTroopsBonus; used by the newer attack and
        /// defence bonus methods.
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
    }
}
