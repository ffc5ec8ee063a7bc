/*
 * Holds the view-bound state for the unit animation on the dragon form: an animation state number,
 * toggle triggers, the loaded unit model id and visibility flags. Monster states and dragon states
 * share the one AnimationState property; which enum a value means depends on which method set it.
 * Triggers are flipped rather than set to true, so each call makes a change the view can observe.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Stormfall.Forms.Dragon
{
    public class DragonInfoAnimationContext : SimpleContext
    {
        public enum DragonAnimationStates
        {
            Idle = 0,
            Attack = 1,
            Hit = 2,
        }

        public enum MonsterAnimationStates
        {
            Idle = 0,
            Attack1 = 1,
            Attack2 = 2,
            Hit1 = 3,
            Hit2 = 4,
            Death = 5,
            InstantDeath = 6,
        }

        public readonly IntProperty AnimationState = new IntProperty();
        public readonly BoolProperty AnimationTrigger = new BoolProperty();

        /// <summary>
        /// Starts at -1, so the first LoadUnit with a real model id changes the value.
        /// </summary>
        public readonly IntProperty UnitModelId = new IntProperty(-1);
        public readonly BoolProperty UnitLoadTrigger = new BoolProperty();

        public readonly BoolProperty ShowDragon = new BoolProperty();
        public readonly BoolProperty IsPortraitView = new BoolProperty(true);

        public void LoadUnit(int unitModelId, bool dead)
        {
            AnimationState.Set(!dead ? (int)MonsterAnimationStates.Idle : (int)MonsterAnimationStates.InstantDeath);
            // If the id did not change, Set returns false and the load trigger is flipped instead,
            // forcing a reload of the same model.
            var res = UnitModelId.Set(unitModelId);
            if (!res)
            {
                UnitLoadTrigger.Set(!UnitLoadTrigger);
            }
        }

        /// <summary>
        /// Plays Death when health is within double.Epsilon of zero. Otherwise it alternates hit
        /// animations: after Hit1 comes Hit2, and after any other state comes Hit1.
        /// </summary>
        public void Hit(UserReadContext user)
        {
            var health = user.Dragon.GetCurrentMonsterHealth();
            var isKilled = System.Math.Abs(health) <= double.Epsilon;
            if (isKilled)
            {
                AnimationState.Set((int)MonsterAnimationStates.Death);
            }
            else
            {
                AnimationState.Set(AnimationState.Value != (int)MonsterAnimationStates.Hit1
                                           ? (int)MonsterAnimationStates.Hit1
                                           : (int)MonsterAnimationStates.Hit2);
            }

            TurnTrigger();
        }

        private void TurnTrigger()
        {
            AnimationTrigger.Set(!AnimationTrigger);
        }
        
        /// <summary>
        /// Uses the dragon enum: Attack when the dragon is active, otherwise Hit.
        /// </summary>
        public void SetDragonAnimationState(UserReadContext user)
        {
            AnimationState.Set(user.Dragon.IsActive() ? (int)DragonAnimationStates.Attack : (int)DragonAnimationStates.Hit);
        }
    }
}
