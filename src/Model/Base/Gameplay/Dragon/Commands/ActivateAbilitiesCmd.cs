/*
 * Activates the user's selected dragon abilities for a fixed number of hours. Validate checks the
 * VIP and total ability limits, checks that no activation is still running and that the price is
 * affordable, and stores that price for PreEdit, so it must run first. PreEdit applies the change
 * locally: the daily count, finish time and cost, plus instant resource or troop bonuses worked
 * out from static level data, recording what it added. Edit swaps those predicted bonuses for the
 * ones in the received output and merges the returned effects, while Undo reverses PreEdit from
 * the saved fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Effects;
namespace Assets.Model.Base.Gameplay.Dragon.Commands
{
    using Troops = Assets.Model.Gameplay.Troops.Troops;

    public class ActivateAbilitiesCmd : UserEditCmd<ActivateAbilitiesCmd.Output>
    {
        /// <summary>
        /// Activation cost computed in Validate and spent in PreEdit; Undo gives it back.
        /// </summary>
        private DragonResources _price;

        /// <summary>
        /// Troops and resources granted by PreEdit as instant bonuses, kept so Edit and Undo can
        /// take exactly these amounts back out.
        /// </summary>
        private Troops _addedTroops;

        private Resources _addedResources;

        /// <summary>
        /// State before PreEdit, restored by Undo; the previous finish time also decides whether
        /// the expiry notification is rescheduled.
        /// </summary>
        private int _prevActivationCount;

        private DateTime? _prevFinishTime;

        public ActivateAbilitiesCmd()
        {
            this.Init("Dragon.ActivateAbilities");
        }

        protected override void Validate(UserReadContext user)
        {
            IEnumerable<int> selectedAbilities = user.Dragon.SelectedAbilities;
            // VIP abilities have their own cap, checked whether or not the general limit is
            // enabled.
            if (selectedAbilities.Count(new Func<int, bool>(ActivateAbilitiesCmd.IsVipAbility)) > AppModel.Settings.Features.Dragon.MaxActiveVipAbilitiesCount)
            {
                throw new ClientLogicException(ErrorCode.DragonActication_ActiveVipAbilitiesLimitReached, "Active vip abilities limit reached");
            }
            // The general cap applies only when the feature flag is on, and it counts every
            // selected ability, VIP ones included.
            if (AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled && selectedAbilities.Count() > user.Dragon.MaxActiveAbilitites)
            {
                throw new ClientLogicException(ErrorCode.DragonActication_ActiveAbilitiesLimitReached, "Active abilities limit reached");
            }
            DateTime? activationFinishTime = user.Dragon.ActivationFinishTime;
            // Rejects only while the previous finish time is still later than the normalization
            // time; a null finish time passes, and so does one exactly equal to that time, since
            // the test is strictly greater.
            if ((activationFinishTime != null ? (activationFinishTime.GetValueOrDefault() > user.Normalization.Time ? 1 : 0) : 0) != 0)
            {
                throw new ClientLogicException(ErrorCode.DragonActication_AlreadyActivated, "User can not activate abilities while ability expiration time did not pass");
            }
            // The price depends on the selected set and is kept for PreEdit and Undo.
            this._price = user.Dragon.GetActivationPrice(selectedAbilities);
            if (!user.Dragon.IsEnough(this._price))
            {
                throw new ClientLogicException(ErrorCode.DragonActication_NotEnoughResources, "Not enough resources to activate dragon ability");
            }
        }

        protected override void PreEdit(UserEditContext user)
        {
            this._prevActivationCount = user.Dragon.TodayActivationCount;
            this._prevFinishTime = user.Dragon.ActivationFinishTime;
            // Activations last this many hours, so the previous start time is the previous finish
            // time minus this span.
            TimeSpan expirationTime = TimeSpan.FromHours(AppModel.Settings.Features.Dragon.AbilityExpirationTimeInHours);
            DateTime? activationFinishTime = user.Dragon.ActivationFinishTime;
            if (activationFinishTime.HasValue)
            {
                DateTime activationStartTime = activationFinishTime.Value - expirationTime;
                // Resets the daily counter when the previous activation began before midnight of
                // the normalization day; e.g. with 6 hours, a finish yesterday at 22:00 gives a
                // start yesterday at 16:00, so the count returns to 0, while a start today at
                // 01:00 keeps it.
                if (activationStartTime < user.Normalization.Time.Date)
                {
                    user.Dragon.TodayActivationCount = 0;
                }
            }
            // Runs after the reset above, so a count left from an earlier day does not block
            // today's first activations.
            if (user.Dragon.TodayActivationCount >= AppModel.Settings.Features.Dragon.MaxActivationPerDay)
            {
                throw new ClientLogicException(ErrorCode.DragonActication_ActivationPerDayLimitReached, string.Format("User can not activate ability more than {0} times per day", AppModel.Settings.Features.Dragon.MaxActivationPerDay));
            }
            // The new activation runs from the normalization time for the configured span and
            // counts toward today's total.
            DateTime finishTime = user.Normalization.Time + expirationTime;
            user.Dragon.ActivationFinishTime = new DateTime?(finishTime);
            user.Dragon.TodayActivationCount++;
            user.Dragon.SubstractResources(this._price);
            this._addedTroops = new Troops();
            this._addedResources = new Resources();
            // Only abilities whose type id is a key of the selected-level map contribute, and
            // their current level is written into that map.
            foreach (Ability ability in user.Dragon.Abilities)
            {
                if (user.Dragon.SelectedAbilitiesLevelById.ContainsKey(ability.TypeId))
                {
                    user.Dragon.SelectedAbilitiesLevelById[ability.TypeId] = ability.ConstructionInfo.Level;
                    AbilityType abilityType = ability.AbilityType;
                    // LevelInfos is indexed by level minus one, so a selected ability must be at
                    // level 1 or higher here.
                    AbilityTypeLevelInfo abilityTypeLevelInfo = abilityType.LevelInfos[ability.ConstructionInfo.Level - 1];
                    AbilityBonus abilityBonusLevelInfo = abilityTypeLevelInfo.Bonus;
                    // Abilities whose effect type is not an instant one give a pair of nulls and
                    // add nothing.
                    ActivateAbilitiesCmd.Bonuses instantBonuses = ActivateAbilitiesCmd.GetInstantBonuses(abilityType.EffectTypeId, abilityBonusLevelInfo);
                    if (instantBonuses.Resources != null)
                    {
                        this._addedResources.Add(instantBonuses.Resources);
                    }
                    if (instantBonuses.Troops != null)
                    {
                        this._addedTroops.AddTroops(instantBonuses.Troops);
                    }
                }
            }
            // Granted here from the locally computed amounts; Edit later takes these exact amounts
            // back out and applies the output's amounts instead.
            AddInstantBonueses(user, this._addedResources, this._addedTroops);
            // Schedules the expiry notification when there was no earlier finish time or the
            // earlier one differs from the new one.
            if (this._prevFinishTime == null || (this._prevFinishTime != null && this._prevFinishTime.GetValueOrDefault() != finishTime))
            {
                AppModel.LocalNotifications.ScheduleDragonExpired(finishTime);
            }
            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, ActivateAbilitiesCmd.Output output)
        {
            // Order matters: the predicted bonuses come out before the output's bonuses go in, so
            // the user ends up with only the output's amounts.
            RemoveInstantBonuses(user, this._addedResources, this._addedTroops);
            AddInstantBonueses(user, output.Resources, output.Troops);
            // Each returned effect is merged into the user's effects and, if it is active, gets an
            // expiry notification.
            using (List<EffectItem>.Enumerator enumerator = output.Effects.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    EffectItem effect = enumerator.Current;
                    user.Effect.AddOrMergeEffect(effect);
                    ScheduleEffectExpirationNotification(effect);
                }
            }
            AppModel.UserNotes.Update(user.Id, user.Effect.EffectItems);
            // After the effects change, construction, conversion jobs, ability timers and hit
            // refresh are recalculated at the normalization time.
            DateTime time = user.Normalization.Time;
            user.ConstructionData.UpdateAcceleration(user, time);
            user.ResourcesConversion.UpdateJobsAcceleration(time);
            user.Dragon.UpdateAbilitiesAcceleration(time);
            user.Dragon.UpdateHitsRefreshTime(time);
            user.Effect.OnEffectsChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user)
        {
            // Restores the count and finish time, refunds the price and removes the predicted
            // bonuses, then reschedules the old expiry or cancels it if there was no earlier
            // finish time.
            user.Dragon.TodayActivationCount = this._prevActivationCount;
            user.Dragon.ActivationFinishTime = this._prevFinishTime;
            user.Dragon.AddResources(this._price);
            RemoveInstantBonuses(user, this._addedResources, this._addedTroops);
            if (this._prevFinishTime != null)
            {
                AppModel.LocalNotifications.ScheduleDragonExpired(this._prevFinishTime.Value);
            }
            else
            {
                AppModel.LocalNotifications.CancelDragonExpired();
            }
            user.Dragon.OnChanged.Enqueue();
            return;
        }

        /// <summary>
        /// Looks up the static ability type and counts the ability as VIP when its group is Vip.
        /// </summary>
        private static bool IsVipAbility(int abilityId)
        {
            AbilityType abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(abilityId);
            return abilityType.GroupId == AbilityGroupId.Vip;
        }

        /// <summary>
        /// Resources go straight to the user. Troops go to the user's troops or, when the bunker
        /// feature is on, into the payload of the bunker unit, which is found or created. The
        /// troops-changed event fires in both cases.
        /// </summary>
        private static void AddInstantBonueses(UserEditContext user, Resources resources, Troops troops)
        {
            if (resources != null)
            {
                user.Resources.Add(resources);
            }
            if (troops != null)
            {
                if (!AppModel.Settings.Features.Unit.BunkerEnabled)
                {
                    user.Troops.AddTroops(troops);
                }
                else
                {
                    Unit unit = user.Units.FindOrCreateInBunkerUnit();
                    unit.MergeTroopsPayload(troops);
                }
                user.Troops.OnTroopsChanged.Enqueue(troops);
            }
        }

        /// <summary>
        /// Mirrors AddInstantBonueses, taking troops out of the same place they were put, which
        /// depends on the bunker flag at call time.
        /// </summary>
        private static void RemoveInstantBonuses(UserEditContext user, Resources resources, Troops troops)
        {
            if (resources != null)
            {
                user.Resources.Substract(resources);
            }
            if (troops != null)
            {
                if (!AppModel.Settings.Features.Unit.BunkerEnabled)
                {
                    user.Troops.RemoveTroops(troops);
                }
                else
                {
                    Unit unit = user.Units.FindOrCreateInBunkerUnit();
                    unit.TroopsPayload.Troops.RemoveTroops(troops);
                }
                user.Troops.OnTroopsChanged.Enqueue(troops);
            }
        }

        /// <summary>
        /// Only TroopsInstantly yields troops, and only the three instant resource types yield
        /// resources; any other effect type returns both as null.
        /// </summary>
        private static ActivateAbilitiesCmd.Bonuses GetInstantBonuses(AbilityEffectTypeId effectTypeId, AbilityBonus bonus)
        {
            Troops troopsBonuses = null;
            Resources resourcesBonuses = null;
            if (effectTypeId == AbilityEffectTypeId.TroopsInstantly)
            {
                troopsBonuses = GetInstantTroopsBonuses(bonus.Troops);
            }
            if (effectTypeId == AbilityEffectTypeId.MoneyInstantly || effectTypeId == AbilityEffectTypeId.TitaniteInstantly || effectTypeId == AbilityEffectTypeId.UraniumInstantly)
            {
                resourcesBonuses = GetInstantResourcesBonuses(effectTypeId, bonus.EffectValue);
            }
            return new ActivateAbilitiesCmd.Bonuses(troopsBonuses, resourcesBonuses);
        }

        /// <summary>
        /// Builds a new Troops holding every type and count of the static bonus troops.
        /// </summary>
        private static Troops GetInstantTroopsBonuses(Troops bonusTroops)
        {
            Troops troops = new Troops();
            using (Dictionary<int, long>.Enumerator enumerator = bonusTroops.CountByType.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<int, long> troopCount = enumerator.Current;
                    troops.AddTroops(troopCount.Key, troopCount.Value);
                }
            }
            return troops;
        }

        /// <summary>
        /// Puts effectValue in the slot that matches the effect type (second for money, third for
        /// uranium, fourth for titanite) and zero everywhere else; e.g. UraniumInstantly with 500
        /// gives (0, 0, 500, 0, 0, 0).
        /// </summary>
        private static Resources GetInstantResourcesBonuses(AbilityEffectTypeId effectTypeId, double effectValue)
        {
            return new Resources(0.0, (effectTypeId == AbilityEffectTypeId.MoneyInstantly) ? effectValue : 0.0, (effectTypeId == AbilityEffectTypeId.UraniumInstantly) ? effectValue : 0.0, (effectTypeId == AbilityEffectTypeId.TitaniteInstantly) ? effectValue : 0.0, 0.0, 0.0);
        }

        private void ScheduleEffectExpirationNotification(EffectItem effect)
        {
            // Only effects whose active state is in the Active order get a notification, timed to
            // that state's Until.
            if (effect.ActiveState == null || effect.ActiveState.StateOrderId != StateEffectOrderId.Active)
            {
                return;
            }
            AppModel.LocalNotifications.ScheduleEffectExpiringNotification((int)effect.TypeId, effect.ActiveState.Until);
        }

        /// <summary>
        /// Activation result: the effects to merge, plus troops and resources that replace the
        /// locally predicted bonuses, each under a short JSON key.
        /// </summary>
        public class Output
        {
            [JsonAttribute("s")]
            public List<EffectItem> Effects;

            [JsonAttribute("t")]
            public Troops Troops;

            [JsonAttribute("r")]
            public Resources Resources;
        }

        /// <summary>
        /// The pair of instant bonuses for one ability; either part may be null.
        /// </summary>
        private struct Bonuses
        {
            public readonly Troops Troops;

            public readonly Resources Resources;

            public Bonuses(Troops troops, Resources resources)
            {
                this.Troops = troops;
                this.Resources = resources;
            }
        }
    }
}
