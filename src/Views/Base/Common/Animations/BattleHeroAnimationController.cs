/*
 * Switches a hero's Animator between idle, win and fail through an integer parameter.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations {
    public class BattleHeroAnimationController : MonoBehaviour {
        private const string StatePropertyName = "State";

        [HideInInspector]
        public Animator Animator;

        /// <summary>
        /// Calls Start first so the Animator is fetched even before Unity runs Start, then writes
        /// the state's integer value.
        /// </summary>
        public void SetState(AnimationState state) {
            this.Start();
            if (this.Animator) {
                this.Animator.SetInteger(StatePropertyName, (int)state);
            }
        }

        protected void Start() {
            if (!this.Animator) {
                this.Animator = this.GetComponent<Animator>();
            }
        }

        protected void OnAction() {
            this.SetState(AnimationState.Idle);
        }

        public enum AnimationState {
            Idle = 0,
            Win = 1,
            Fail = 2
        }
    }
}
