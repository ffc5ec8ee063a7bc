using System;
using UnityEngine;

namespace Assets.Views.Common.Animations
{
    /// <summary>
    /// Plays on the sibling Animation the clip that Keys pair with the state set. A deferred state
    /// is played on the next Update, and only the last one set is played.
    /// </summary>
    public class AnimationStateSetter<TState, TKey> : MonoBehaviour, IStateSetter where TKey : StateKey<TState>
    {
        public TKey[] Keys = new TKey[0];

        private bool _deferred;
        private TState _deferredState;

        public TState State { get; private set; }

        public void SetState(TState state)
        {
            _deferred = false;
            State = state;
            var anim = GetComponent<UnityEngine.Animation>();
            foreach (var key in Keys)
            {
                if (Equals(key.State, state))
                {
                    if (anim != null)
                        anim.Play(key.Animation);
                    return;
                }
            }
        }

        public void SetStateDeferred(TState state)
        {
            _deferred = true;
            _deferredState = state;
        }

        void IStateSetter.SetState(int state)
        {
            SetState((TState)Enum.ToObject(typeof(TState), state));
        }

        protected void Update()
        {
            if (_deferred)
                SetState(_deferredState);
        }
    }
}
