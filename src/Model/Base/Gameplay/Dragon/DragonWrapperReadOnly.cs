/*
 * Exposes a user's dragon state without changing it: every property reads through
 * GameData.DragonData and falls back to an empty string, 0 or null when the user has no dragon
 * data. Query methods combine that state with static ability definitions, app settings, the effect
 * wrapper and the resource wrapper to decide whether research, activation or a battle is possible,
 * and to compute prices, monster health and remaining times. The protected fields and the
 * protected DragonData setter are left for subclasses, which are the only place state can be
 * replaced.
 */
using Assets.Model.Gameplay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Users;

using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Effects;
namespace Assets.Model.Base.Gameplay.Dragon
{
    public abstract class DragonWrapperReadOnly
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type found through
        /// reflection.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each instance gets its own named event for subscribers; nothing in this class raises it.
        /// </summary>
        public UserEvent OnChanged = new UserEvent("DragonWrapper.OnChanged");

        protected int HitsMade;

        protected readonly EffectWrapper EffectWrapper;
        protected readonly ResourceWrapper ResourceWrapper;
        protected readonly GlobalEventsWrapper GlobalEventsWrapper;

        protected readonly UserGameData GameData;

        protected DragonWrapperReadOnly(User user, EffectWrapper effect, ResourceWrapper resources,
            GlobalEventsWrapper globalEvents)
        {
            // The constructor stores the result of MustBeUpdatable rather than user.GameData
            // itself, and every later read goes through that reference.
            GameData = user.GameData.MustBeUpdatable();

            EffectWrapper = effect;
            ResourceWrapper = resources;
            GlobalEventsWrapper = globalEvents;
        }

        /// <summary>
        /// Pass-through with no caching, so a replacement of GameData.DragonData is seen at once by
        /// every property below.
        /// </summary>
        protected UserDragonData DragonData
        {
            get { return GameData.DragonData; }
            set { GameData.DragonData = value; }
        }

        /// <summary>
        /// Every property and most methods check this first, so a user without a dragon gets
        /// defaults instead of a null dereference.
        /// </summary>
        public bool HasData
        {
            get { return DragonData != null; }
        }

        public string Name
        {
            get { return HasData ? DragonData.DragonName : string.Empty; }
        }

        public double Points
        {
            get { return HasData ? DragonData.DragonPoints : 0; }
        }

        public int RenameCount
        {
            get { return HasData ? DragonData.RenameCount : 0; }
        }

        public DragonResources Resources
        {
            get { return HasData ? DragonData.Resources : null; }
        }

        public int MaxActiveAbilitites
        {
            get { return HasData ? DragonData.MaxActiveAbilitites : 0; }
        }

        public int TodayActivationCount
        {
            get { return HasData ? DragonData.TodayActivationCount : 0; }
        }

        public DateTime? ActivationFinishTime
        {
            get { return HasData ? DragonData.ActivationFinishTime : default(DateTime?); }
        }

        public IEnumerable<Ability> Abilities
        {
            get { return HasData ? DragonData.Abilities : null; }
        }

        public IEnumerable<int> SelectedAbilities
        {
            // Projects the dictionary keys lazily, so a later change to the dictionary shows up on
            // the next enumeration; null when either the data or the dictionary is missing.
            get { return HasData && DragonData.SelectedAbilitiesLevelById != null ? DragonData.SelectedAbilitiesLevelById.Select(pair => pair.Key) : null; }
        }

        public Dictionary<int, int> SelectedAbilitiesLevelById
        {
            get { return HasData ? DragonData.SelectedAbilitiesLevelById : null; }
        }

        public int MonsterId
        {
            get { return HasData ? DragonData.MonsterId : 0; }
        }

        public int HitsCount
        {
            get { return HasData ? DragonData.HitsCount : 0; }
        }

        public int TodayFightsCount
        {
            get { return HasData ? DragonData.TodayFightsCount : 0; }
        }

        public double MonsterMaxHealth
        {
            get { return HasData ? DragonData.MonsterMaxHealth : 0; }
        }

        public double BattleRewardPoints
        {
            // Reward is the monster's maximum health scaled by a settings coefficient, e.g. 1000
            // health with a coefficient of 0.1 gives 100 points.
            get { return HasData ? DragonData.MonsterMaxHealth * AppModel.Settings.Features.Dragon.MonsterLastHitPowerCoef : 0; }
        }

        public DateTime? HitsRefreshTime
        {
            get { return HasData ? DragonData.HitsRefreshTime : default(DateTime?); }
        }

        public DateTime? LastRefreshTime
        {
            get { return HasData ? DragonData.LastRefreshTime : default(DateTime?); }
        }

        public IEnumerable<Hit> Hits
        {
            get { return HasData ? DragonData.MonsterHitsList : null; }
        }

        public Ability GetAbility(int id)
        {
            // SingleOrDefault returns null when no ability has this type id and throws if two
            // share it.
            return HasData ? DragonData.Abilities.SingleOrDefault(s => s.TypeId == id) : null;
        }

        public bool CanResearchAbilityNow()
        {
            // Short-circuit order matters: Abilities is null without data, so HasData must be
            // checked before Any runs.
            if (!HasData || Abilities.Any(a => a.ConstructionInfo.IsInProgress))
            {
                // a research is already in progress
                return false;
            }

            var abilities = DragonData.Abilities;

            // if anything is left to research - return true
            foreach (var staticAbilityType in StaticData.Current.DragonAbilitiesData.AbilityTypes)
            {
                // For each static ability type, scan the owned abilities for a match; an owned
                // type is researchable only below its maximum level.
                var isNeverUpgraded = true;
                for (int j = 0; j < abilities.Count; j++)
                {
                    var a = abilities[j];

                    if (a.TypeId != staticAbilityType.Id)
                    {
                        continue;
                    }

                    // if have ability with this id - we already have researched some of the upgrades
                    isNeverUpgraded = false;

                    // if the ability is not at max level - ok
                    if (a.ConstructionInfo.Level != a.AbilityType.LevelInfos.Count)
                    {
                        // Maximum level equals the number of level infos: with 3 level infos, an
                        // ability at level 2 still has an upgrade left, at level 3 it does not.
                        return true;
                    }
                }

                // abilities that were never researched can be researched - and most time this is the case
                if (isNeverUpgraded)
                {
                    return true;
                }
            }

            // Reached only when every static type is owned and at its maximum level.
            return false;
        }

        /// <summary>
        /// Checks dragon points, then dragon resources, then ordinary resources, stopping at the
        /// first shortfall; a null resource part of the price counts as free.
        /// </summary>
        public bool IsEnough(AbilityImprovementPrice price)
        {
            if (!HasData)
            {
                return false;
            }

            if (price.DragonPoints > DragonData.DragonPoints)
            {
                return false;
            }

            // Uses the DragonResources overload below, which also requires data.
            if (price.DragonResources != null && !IsEnough(price.DragonResources))
            {
                return false;
            }

            if (price.Resources != null && !ResourceWrapper.IsEnough(price.Resources))
            {
                return false;
            }

            return true;
        }

        public bool IsEnough(DragonResources resources)
        {
            if (!HasData)
            {
                return false;
            }

            return DragonData.Resources.CanSubstract(resources);
        }

        public bool IsEnoughResources(DragonResources resources)
        {
            return IsEnough(resources);
        }

        public bool IsActive()
        {
            // Compared with GameData.NormalizationTime, not the wall clock, and strictly later, so
            // a finish time equal to it counts as inactive.
            return ActivationFinishTime.HasValue && ActivationFinishTime.Value > GameData.NormalizationTime;
        }

        public bool HasBattle()
        {
            // With a daily limit of 3 and 3 fights already today this is false whatever HitsCount
            // is; otherwise at least one hit must remain.
            var maxFights = TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay;
            return !maxFights && HitsCount > 0;
        }

        /// <summary>
        /// A null id list costs nothing; the HashSet collapses duplicate ids so each ability is
        /// charged once, and ids the user does not own add nothing.
        /// </summary>
        public DragonResources GetActivationPrice(IEnumerable<int> ablitiesIds)
        {
            if (ablitiesIds == null)
            {
                return new DragonResources();
            }

            var ids = new HashSet<int>(ablitiesIds);

            //активируем способности
            var price = new DragonResources();

            if (Abilities != null)
            {
                foreach (var ability in Abilities)
                {
                    if (!ids.Contains(ability.TypeId))
                        continue;

                    //находим стоимость использования
                    var staticAbility = ability.AbilityType;
                    // Levels are 1-based here: an ability at level 2 reads its activation price
                    // from LevelInfos[1].
                    var abilityPrice = staticAbility.LevelInfos[ability.ConstructionInfo.Level - 1].ActivationPrice;
                    if (abilityPrice != null)
                    {
                        price.Add(abilityPrice);
                    }
                }
            }

            return price;
        }

        public IEnumerable<Ability> GetActivableAbilities(bool checkIfHidden = true)
        {
            // Deferred filter: the conditions run on enumeration, against whatever abilities exist
            // then.
            return (Abilities ?? Enumerable.Empty<Ability>()).Where(ability =>
            {
                var hasEffect = (int)ability.AbilityType.EffectTypeId > 0;
                var isSlot = ability.AbilityType.GroupId == AbilityGroupId.Slot;
                // An ability is hidden when the ability named by its HidesByAbilityId is owned at
                // level 1 or above; passing false skips this check.
                var isHidden = checkIfHidden && ability.AbilityType.HidesByAbilityId.HasValue &&
                               Abilities.Any(ab => ab.TypeId == ability.AbilityType.HidesByAbilityId.Value && ab.ConstructionInfo.Level > 0);

                // Slot abilities, abilities without an effect and unresearched ones (level 0) are
                // never activable.
                return !isSlot && hasEffect && !isHidden && ability.ConstructionInfo.Level > 0;
            });
        }

        /// <summary>
        /// Returns null for an unknown type, an empty list when it has no requirements, every
        /// requirement when the user owns no abilities, and otherwise only the unmet ones.
        /// </summary>
        public IEnumerable<RequiredAbility> GetRequiredAbilities(int typeId)
        {
            var ability = StaticData.Current.DragonAbilitiesData.GetAbilityType(typeId);
            if (ability == null)
            {
                return null;
            }

            if (ability.RequiredAbilities == null || ability.RequiredAbilities.Count == 0)
            {
                return new List<RequiredAbility>();
            }

            if (Abilities == null || !Abilities.Any())
            {
                return ability.RequiredAbilities;
            }

            return ability.RequiredAbilities.Where(IsRequired);
        }

        public bool HasRequired(int typeId)
        {
            var reqs = GetRequiredAbilities(typeId);
            // True both for an unknown type (null) and when any requirement is unmet.
            return reqs == null || reqs.Any();
        }

        /// <summary>
        /// A requirement is unmet when the ability is missing or below the required level, e.g.
        /// required level 3 with owned level 2 is still required.
        /// </summary>
        bool IsRequired(RequiredAbility req)
        {
            if (Abilities == null)
            {
                return true;
            }

            var ability = Abilities.FirstOrDefault(a => a.TypeId == req.AbilityTypeId);
            if (ability == null)
            {
                return true;
            }

            return ability.ConstructionInfo.Level < req.RequiredLevel;
        }

        public double GetCurrentMonsterHealth()
        {
            // Current health is the sum of Damage over unused hits: unused hits of 100 and 200
            // plus a used hit of 50 give 300.
            return HasData
                ? DragonData.MonsterHitsList.Where(hit => !hit.Used).Sum(hit => hit.Damage)
                : 0;
        }

        public TimeSpan GetAbilityImprovementTime(AbilityTypeLevelInfo abilityLevelInfo)
        {
            // The research acceleration effect power and the base duration both go to
            // GetConstructionTicks3, which yields the shortened duration in ticks.
            double powerEffect = EffectWrapper.GetPowerEffect(EffectTypeId.DragonAbilitiesResearchAcceleration);

            var improvementTime = TimeSpan.FromSeconds(abilityLevelInfo.ImprovementSeconds);
            var actualImprovementTimeTicks = ConstructionData.GetConstructionTicks3(improvementTime, powerEffect);
            var actualImprovementTime = TimeSpan.FromTicks(actualImprovementTimeTicks);
            return actualImprovementTime;
        }

        public double GetLeftHitsRefreshSeconds()
        {
            if (!HitsRefreshTime.HasValue)
            {
                return 0;
            }

            // Measured from NormalizationTime; goes negative once the refresh time has passed, and
            // is 0 when no refresh time is set.
            return (HitsRefreshTime.Value - GameData.NormalizationTime).TotalSeconds;
        }

        public double GetLeftBattlesRefreshSeconds()
        {
            // Counts up to the next UTC midnight of server time but starts from NormalizationTime,
            // e.g. a NormalizationTime of 18:00 on the server's current day gives 21600 seconds.
            var time = AppModel.ServerTime.UtcNow;
            return (time.Date.AddDays(1) - GameData.NormalizationTime).TotalSeconds;
        }
    }
}
