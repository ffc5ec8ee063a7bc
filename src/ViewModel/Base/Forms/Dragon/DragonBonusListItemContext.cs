/*
 * Fills one slot of the dragon's ability list from a State. The slot is shown as locked, as empty
 * when the user's dragon has no ability with the requested TypeId, or as selected, showing that
 * ability's name, level, effect and bonus. Set picks the case, and SetTypeParams reads the bonus
 * for the chosen level from the ability type's LevelInfos. OnOpenAbility opens the ability info
 * form for the AbilityId shown.
 */
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.Model.Common.Logging;

namespace Assets.ViewModel.Base.Forms.Dragon
{
    public class DragonBonusListItemContext: SimpleContext, ISettableContext2<DragonBonusListItemContext.State>
    {
        public enum DragonAbilityState
        {
            Empty,
            Locked,
            Selected
        }

        public class State
        {
            public bool IsLocked;
            /// <summary>
            /// Matched against the TypeId of the abilities in the user's dragon to find the ability
            /// for this slot.
            /// </summary>
            public int TypeId;
            /// <summary>
            /// Если поле нуллабельный, то уровень будет браться из текущего значения способности
            /// </summary>
            public int? LevelInfoByForce;
        }

        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty SimpleName = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty AbilityId = new IntProperty();
        public readonly BoolProperty IsVip = new BoolProperty();
        /// <summary>
        /// Holds a DragonAbilityState cast to int for binding: Empty is 0, Locked is 1 and Selected
        /// is 2.
        /// </summary>
        public readonly IntProperty AbilityState = new IntProperty();
        public readonly IntProperty EffectTypeId = new IntProperty();
        public readonly DoubleProperty BonusValue = new DoubleProperty();
        public readonly IntProperty BonusTroopId = new IntProperty();
        public readonly IntProperty TreeNumber = new IntProperty();

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public virtual void Set(UserReadContext user, DragonBonusListItemContext.State state)
        {
            // A null state leaves every property as it was.
            if (state == null)
                return;

            if (state.IsLocked)
            {
                AbilityState.Set((int)DragonAbilityState.Locked);
                EffectTypeId.Set(0);
                SetDefaultValues();
                return;
            }

            // A null Abilities list is handled the same way as a missing ability and gives the
            // Empty state.
            var ability = user.Dragon.Abilities == null ? null : user.Dragon.Abilities.FirstOrDefault(ab => ab.TypeId == state.TypeId);

            if (ability == null)
            {
                AbilityState.Set((int)DragonAbilityState.Empty);
                EffectTypeId.Set(0);
                SetDefaultValues();
                return;
            }

            // On this branch the defaults are not reset first; SetTypeParams sets the fields from
            // the ability.
            AbilityState.Set((int)DragonAbilityState.Selected);
            SetTypeParams(ability, state);
        }

        private void SetDefaultValues()
        {
            Name.Set(string.Empty);
            SimpleName.Set(string.Empty);
            Level.Set(0);
            AbilityId.Set(0);
            IsVip.Set(false);
            BonusValue.Set(0);
            BonusTroopId.Set(0);
        }

        protected void SetTypeParams(Ability ability, DragonBonusListItemContext.State state)
        {
            if (ability.AbilityType == null)
            {
                Log.Error("Achtung! AbilityType is null!");
                return;
            }

            // A forced level overrides the ability's current level; for example, a forced 3 reads
            // LevelInfos[2] below.
            var level = state.LevelInfoByForce ?? ability.ConstructionInfo.Level;

            AbilityId.Set(ability.TypeId);
            Name.Set(ability.AbilityType.Name);
            // The localization key is built from the type id; TypeId 5 gives
            // "form-dragonInfo-abilitySimpleName_5".
            SimpleName.SetLocalizedValue("form-dragonInfo-abilitySimpleName_" + ability.TypeId);
            IsVip.Set(ability.AbilityType.GroupId == AbilityGroupId.Vip);
            Level.Set(level);
            EffectTypeId.Set((int)ability.AbilityType.EffectTypeId);
            TreeNumber.Set((int)ability.AbilityType.TreeId);

            // Levels are 1-based, so level 1 reads index 0; only levels from 1 to Count are valid.
            // A level of 0 or one above Count logs an error and leaves the bonus values unset.
            if (ability.AbilityType.LevelInfos.Count >= level && level > 0)
            {
                var levelInfo = ability.AbilityType.LevelInfos[level - 1];

                if (levelInfo.Bonus != null)
                {
                    if (ability.AbilityType.EffectTypeId == AbilityEffectTypeId.TroopsInstantly)
                    {
                        if (levelInfo.Bonus.Troops == null || levelInfo.Bonus.Troops.CountByType.Count == 0)
                            Log.Error("Troops bonus is null");
                        else
                        {
                            // Only the first entry of CountByType is shown, with its Key used as
                            // the troop id and its Value as the bonus amount; the Count check
                            // above makes sure the entry exists.
                            var troop = levelInfo.Bonus.Troops.CountByType.FirstOrDefault();
                            BonusValue.Set(troop.Value);
                            BonusTroopId.Set(troop.Key);
                        }
                    }
                    else
                    {
                        // Effect types other than instant troops show the single EffectValue of
                        // the level.
                        BonusValue.Set(levelInfo.Bonus.EffectValue);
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
            AppViewModel.Forms.Open(FormType.DragonAbilityInfoForm, new DragonAbilityInfoContext.State
            {
                TypeId = AbilityId.Value
            });
        }
    }
}
