/*
 * Holds bindable animation state for the unit shown on the dragon form, shared between the info
 * tab, which shows dragon poses, and the battle tab, which shows monster hits and deaths.
 * AnimationState stores values from either enum depending on the caller, so the same integer has
 * different meanings: 1 is Attack for the dragon and Attack1 for the monster.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Dragon
{
    public class DragonInfoAnimationContext : SimpleContext
    {
        public enum DragonAnimationStates
        {
            Idle,
            Attack,
            Hit
        }

        public enum MonsterAnimationStates
        {
            Idle,
            Attack1,
            Attack2,
            Hit1,
            Hit2,
            Death,
            InstantDeath
        }

        public readonly IntProperty AnimationState = new IntProperty();
        public readonly TriggerProperty AnimationTrigger = new TriggerProperty();

        /// <summary>
        /// Starts at -1, so loading any other model id counts as a change.
        /// </summary>
        public readonly IntProperty UnitModelId = new IntProperty(-1);
        public readonly BoolProperty UnitLoadTrigger = new BoolProperty();
        public readonly TriggerProperty MissTrigger = new TriggerProperty();
        public readonly IntProperty Damage = new IntProperty();
        public readonly IntProperty Points = new IntProperty();

        public readonly BoolProperty ShowDragon = new BoolProperty();
        public readonly BoolProperty IsPortraitView = new BoolProperty(true);

        public void LoadUnit(int unitModelId, bool dead)
        {
            AnimationState.Set(dead ? (int)MonsterAnimationStates.InstantDeath : (int)MonsterAnimationStates.Idle);

            var changed = UnitModelId.Set(unitModelId);

            // Reloading the same model leaves UnitModelId unchanged, so flipping UnitLoadTrigger
            // still tells the view to reload.
            if (!changed)
                UnitLoadTrigger.Set(!UnitLoadTrigger.Value);
        }

        public void Hit(double currentHp, double damage, double points)
        {
            if (damage.IsZero())
            {
                Miss();
                return;
            }

            var dead = currentHp.IsZero();
            // Successive hits alternate between Hit1 and Hit2 (Idle, then Hit1, Hit2, Hit1), so
            // each hit is a new state; zero health plays Death.
            var animation = dead
                                ? MonsterAnimationStates.Death
                                : (AnimationState.Value != (int)MonsterAnimationStates.Hit1 ? MonsterAnimationStates.Hit1 : MonsterAnimationStates.Hit2);

            // The double values are truncated for display, so a damage of 12.8 shows as 12.
            Damage.Set((int)damage);
            Points.Set((int)points);
            AnimationState.Set((int)animation);
            AnimationTrigger.Set();
        }

        public void Miss()
        {
            MissTrigger.Set();
        }

        public void SetDragonAnimationState(UserReadContext user)
        {
            // An active dragon shows the Attack pose; any other dragon shows the Hit pose.
            AnimationState.Set(user.Dragon.IsActive() ? (int)DragonAnimationStates.Attack : (int)DragonAnimationStates.Hit);
        }
    }
}
