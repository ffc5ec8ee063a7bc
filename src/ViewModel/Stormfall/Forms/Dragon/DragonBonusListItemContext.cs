/*
 * Fills one ability slot of a dragon ability list from a State (lock flag, ability type id,
 * optional forced level) and the user's dragon abilities. Set picks one of three display states:
 * Locked, Empty or Selected. For Locked and Empty it clears the fields. For Selected it has
 * SetTypeParams copy the name, level, VIP group, effect type, tree and bonus from the ability's
 * type. OnOpenAbility opens the ability form for the AbilityId shown.
 */
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Stormfall.Forms.Dragon
{
    public class DragonBonusListItemContext : SimpleContext, ISettableContext2<DragonBonusListItemContext.State>
    {
        /// <summary>
        /// Stored as an int in AbilityState for the view.
        /// </summary>
        public enum DragonAbilityState
        {
            Empty = 0,
            Locked = 1,
            Selected = 2,
        };

        public class State
        {
            /// <summary>
            /// When true, the slot shows as locked without looking up any ability.
            /// </summary>
            public bool IsLocked;
            public int TypeId;
            /// <summary>
            /// When set, the shown level and bonus come from this level instead of the ability's
            /// built level.
            /// </summary>
            public int? LevelInfoByForce;
        }

        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty AbilityId = new IntProperty();
        public readonly BoolProperty IsVip = new BoolProperty();
        public readonly IntProperty AbilityState = new IntProperty();
        public readonly IntProperty EffectTypeId = new IntProperty();
        public readonly FloatProperty BonusValue = new FloatProperty();
        public readonly IntProperty BonusTroopId = new IntProperty();
        public readonly IntProperty TreeNumber = new IntProperty();

        private static readonly ILog Log = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A null state leaves every property unchanged.
        /// </summary>
        public virtual void Set(UserReadContext user, State state)
        {
            if (state == null)
            {
                return;
            }

            if (state.IsLocked)
            {
                AbilityState.Set((int)DragonAbilityState.Locked);
                EffectTypeId.Set((int)AbilityEffectTypeId.None);
                SetDefaultValues();
                return;
            }

            // A null abilities list is handled like a missing ability, and the first ability with
            // a matching TypeId is used.
            var ability = user.Dragon.Abilities == null
                              ? null
                              : user.Dragon.Abilities.FirstOrDefault(ab => ab.TypeId == state.TypeId);
            if (ability == null)
            {
                AbilityState.Set((int)DragonAbilityState.Empty);
                EffectTypeId.Set((int)AbilityEffectTypeId.None);
                SetDefaultValues();
                return;
            }

            AbilityState.Set((int)DragonAbilityState.Selected);
            SetTypeParams(ability, state);
        }

        private void SetDefaultValues()
        {
            Name.Set(string.Empty);
            Level.Set(0);
            AbilityId.Set(0);
            IsVip.Set(false);
            BonusValue.Set(0);
            BonusTroopId.Set(0);
        }

        /// <summary>
        /// Logs an error and returns without changing any property when AbilityType is null.
        /// </summary>
        protected void SetTypeParams(Ability ability, State state)
        {
            if (ability.AbilityType == null)
            {
                Log.Error("Achtung! AbilityType is null!");
                return;
            }

            var level = state.LevelInfoByForce != null
                                ? (int)state.LevelInfoByForce
                                : (int)ability.ConstructionInfo.Level;

            AbilityId.Set(ability.TypeId);
            Name.Set((string)ability.AbilityType.Name);
            IsVip.Set(ability.AbilityType.GroupId == AbilityGroupId.Vip);
            Level.Set(level);
            EffectTypeId.Set((int)ability.AbilityType.EffectTypeId);
            TreeNumber.Set((int)ability.AbilityType.TreeId);

            // LevelInfos is read one-based by level: level 3 reads index 2. Level 0 or a level
            // above Count is logged as out of range, and the bonus properties keep their earlier
            // values.
            if (ability.AbilityType.LevelInfos.Count >= level && level > 0)
            {
                var bonus = ability.AbilityType.LevelInfos[level - 1];

                if (bonus.Bonus != null)
                {
                    // For an instant-troops effect, the first CountByType entry gives the troop id
                    // (Key) and count (Value). Other effects show EffectValue truncated to int.
                    if (ability.AbilityType.EffectTypeId == AbilityEffectTypeId.TroopsInstantly)
                    {
                        if (bonus.Bonus.Troops == null || bonus.Bonus.Troops.CountByType.Count == 0)
                        {
                            Log.Error("Troops bonus is null");
                            return;
                        }

                        var troopBonus = bonus.Bonus.Troops.CountByType.FirstOrDefault();
                        BonusValue.Set(troopBonus.Value);
                        BonusTroopId.Set(troopBonus.Key);
                    }
                    else
                    {
                        BonusValue.Set((int)bonus.Bonus.EffectValue);
                    }
                }
            }
            else
            {
                Log.Error("Ability level is out of range of LevelInfos list");
            }
        }

        public void OnOpenAbility()
        {
            AppViewModel.Forms.Open(FormType.DragonAbility, new DragonAbilityInfoContext.State { TypeId = AbilityId.Value });
        }
    }
}
