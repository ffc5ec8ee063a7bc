/*
 * Drives one battle unit's Animator, its run to MoveTarget through the TweenPosition on its
 * parent, its facing toward enemies, random slow-motion triggers and its count display. SetState
 * is the entry point for state changes: it stops the tween and both coroutines, writes the state
 * as an integer to the Animator's "State" parameter and, for Run, starts MoveUnit. MoveUnit waits
 * until the Animator reports Idle, then tweens the parent toward the target while a coroutine
 * keeps the parent turned toward the enemies. When the tween finishes, OnAction returns the unit
 * to Idle unless it is dead and raises OnActionEvent with the finished state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;

using UnityEngine;
using Assets.ViewModel.Base.Common.Animations;

namespace Assets.Views.Base.Common.Animations
{
    public class BattleUnitAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Movement speed in world units per second; the tween duration is the distance to
        /// MoveTarget divided by this value.
        /// </summary>
        public float Speed = 1f;
        public float FrontRange = 0.5f;

        /// <summary>
        /// Probabilities compared against Random.value in DoSlowMotion. A chance of 1 always
        /// triggers, and 0.15 triggers on roughly 15 percent of calls.
        /// </summary>
        public float SlowMotionChance = 0.15f;
        public float FatalitySlowMotionChance = 1f;

        public const string StatePropertyName = "State";

        private const string IdleStateName = "Idle";

        public event Action<BattleUnitAnimationController, SubBattleController.AnimationState> OnActionEvent;
        
        [HideInInspector]
        public Animator Animator;

        public TweenPosition PositionTweener;

        public Vector3 MoveTarget;


        [HideInInspector]
        public List<BattleUnitAnimationController> Enemies;

        [HideInInspector]
        public BattleContext.BattleUnitConfig Config;

        public BattleUnitUiController Ui;

        /// <summary>
        /// Gates OnSlowMotion only; fatality slow motion ignores this flag.
        /// </summary>
        public bool EnableSimpleSlowMotion;

        public SubBattleController.AnimationState State { get; private set; }

        public long CurrentCount
        {
            get { return _currentCount; }
            set
            {
                _currentCount = value;
                SetUiData();
            }
        }

        public long InitCount
        {
            get { return _initCount; }
            set
            {
                _initCount = value;
                SetUiData();
            }
        }

        /// <summary>
        /// The setter refreshes the UI like the other counts, but the dead count is not among the
        /// values SetUiData sends.
        /// </summary>
        public long DeadCount
        {
            get { return _deadCount; }
            set
            {
                _deadCount = value;
                SetUiData();
            }
        }

        private long _currentCount;
        private long _initCount;
        private long _deadCount;

        private Coroutine _lookAtEnemies;
        private Coroutine _moveUnit;

        /// <summary>
        /// Start calls this again, so at runtime Animator is always re-fetched from this object.
        /// PositionTweener is replaced by the parent's TweenPosition whenever there is a parent.
        /// </summary>
        protected void Reset()
        {
            Animator = GetComponent<Animator>();

            if (transform.parent != null)
            {
                PositionTweener = transform.parent.GetComponent<TweenPosition>();
            }
        }

        protected void Start()
        {
            Reset();
        }

        public void ResetUi( bool isRight )
        {
            if (Ui)
            {
                // Unparenting keeps the bar from inheriting the unit's rotation when the parent
                // turns toward enemies, and zero euler angles give the bar a fixed orientation.
                Ui.transform.parent = null;
                Ui.transform.eulerAngles = Vector3.zero;

                var troopsType = (TroopsTypeId)Config.Id;

                // isRight becomes the isEnemy argument, so right-side units get EnemyColor on
                // their bar.
                Ui.SetStaticParams(troopsType.IsMutant(), troopsType.IsRed(), isRight);
            }
        }

        /// <summary>
        /// Because ResetUi detaches the UI, it is not destroyed along with the unit and has to be
        /// destroyed here.
        /// </summary>
        public void OnDestroy()
        {
            if (Ui)
            {
                DestroyImmediate(Ui.gameObject);
            }
        }

        public void SetState(SubBattleController.AnimationState state)
        {
            // Returning early means a repeated SetState(Run) does not restart a run already under
            // way.
            if (State == state)
            {
                return;
            }

            // Any state change first halts the running tween and both coroutines, so a new state
            // never overlaps with a previous run.
            PositionTweener.Stop();

            if (_lookAtEnemies != null)
            {
                StopCoroutine(_lookAtEnemies);
            }

            if (_moveUnit != null)
            {
                StopCoroutine(_moveUnit);
            }

            State = state;

            if (Animator)
            {
                Animator.SetInteger(BattleUnitAnimationController.StatePropertyName, (int)state);
            }

            // SetState only records Run; MoveUnit configures and starts the tween later.
            if (state == SubBattleController.AnimationState.Run)
            {
                _moveUnit = StartCoroutine(MoveUnit());
            }
        }

        public IEnumerator MoveUnit()
        {
            if (!PositionTweener)
            {
                yield break;
            }

            // Movement begins only once layer 0 of the Animator is in the Idle state, checked once
            // per frame.
            while (!Animator.GetCurrentAnimatorStateInfo(0).IsName(IdleStateName))
            {
                yield return null;
            }

            PositionTweener.transform.LookAt(MoveTarget);
            Animator.SetInteger(BattleUnitAnimationController.StatePropertyName, (int)SubBattleController.AnimationState.Run);
            State = SubBattleController.AnimationState.Run;

            PositionTweener.worldSpace = true;

            PositionTweener.from = PositionTweener.transform.position;
            PositionTweener.to = MoveTarget;
            // Keeps the current height so the unit moves only across the ground plane.
            PositionTweener.to.y = PositionTweener.transform.position.y;
            
            // The run completes through OnAction, which fires when the tween ends.
            PositionTweener.SetOnFinished(OnAction);

            PositionTweener.ResetOnEnable = true;

            PositionTweener.enabled = true;

            // Example: a target 3 units away at Speed 1.5 gives a 2-second tween. The distance
            // uses the unflattened target, so any height difference also lengthens the run.
            PositionTweener.duration = (PositionTweener.transform.position - MoveTarget).magnitude / Speed;

            _lookAtEnemies = StartCoroutine(LookAtEnemiesCoroutine());
        }

        private IEnumerator LookAtEnemiesCoroutine()
        {
            while (true)
            {
                LookAtEnemies();
                yield return null;
            }
        }

        /// <summary>
        /// Example: enemies at x 2 and 4 and z 0 and 6 give a target of (3, 0, 3). With an empty
        /// list, the parent turns toward the world origin.
        /// </summary>
        public void LookAtEnemies()
        {
            Vector3 enemiesPosition = new Vector3(
                 Enemies.Count > 0 ? Enemies.Average(o => o.transform.position.x) : 0,
                 0,
                 Enemies.Count > 0 ? Enemies.Average(o => o.transform.position.z) : 0);

            transform.parent.LookAt(enemiesPosition);
        }

        /// <summary>
        /// Включает slowmotion эффект
        /// </summary>
        /// <param name="timeScale">Множитель скорости</param>
        /// <param name="chance">Вероятность эффекта</param>
        public void DoSlowMotion(float timeScale, float chance)
        {
            // Random.value lies in 0 to 1 inclusive, so a chance of 1 always passes.
            var rnd = UnityEngine.Random.value;
            if (rnd <= chance)
            {
                if (EffectsController.Instance)
                {
                    // A near-zero scale uses the controller's SlowTimescale through the
                    // parameterless overload.
                    if (timeScale < 1e-6f)
                    {
                        EffectsController.Instance.EnableSlowMotion();
                    }
                    else
                    {
                        EffectsController.Instance.EnableSlowMotion(timeScale);
                    }
                }
            }
        }

        #region OnEvents

        /// <summary>
        /// Обновляет данные в UI
        /// </summary>
        public void SetUiData()
        {
            if (Ui)
            {
                Ui.SetParams(_currentCount, _initCount);
            }
        }

        /// <summary>
        /// Вызывается при завершении движения
        /// </summary>
        public void OnAction()
        {
            if (_lookAtEnemies != null)
            {
                StopCoroutine(_lookAtEnemies);
            }

            // The state is captured before the reset to Idle so listeners learn which action
            // finished, for example Run.
            SubBattleController.AnimationState oldState = State;
            // A dead unit stays in Death. Every other state goes back to Idle, which also stops
            // the tween and coroutines through SetState.
            if (State != SubBattleController.AnimationState.Death)
                SetState(SubBattleController.AnimationState.Idle);
           
            if (OnActionEvent != null)
            {
                OnActionEvent(this, oldState);
            }

        }

        /// <summary>
        /// Включает замедление времени для атаки
        /// </summary>
        public void OnSlowMotion(float timeScale)
        {
            if (EnableSimpleSlowMotion)
            {
                DoSlowMotion(timeScale, SlowMotionChance);
            }
        }

        /// <summary>
        /// Включает замедление времени для fatality
        /// </summary>
        public void OnFatalitySlowMotion(float timeScale)
        {
            DoSlowMotion(timeScale, FatalitySlowMotionChance);
        }

        /// <summary>
        /// Выключает замедление
        /// </summary>
        public void OnNormalMotion()
        {
            // Restores normal speed and colours whichever slow-motion call started them.
            if (EffectsController.Instance)
            {
                EffectsController.Instance.DisableSlowMotion();
            }
        }

        #endregion
    }
}
