/*
 * Plays a scripted fight between two sides, where each ScheduledUnit keeps a queue of animation
 * states stored as integers. Play turns units toward their enemies and starts any unit whose first
 * step is Run. After that, only OnAction moves the queues forward, so SubscribeAllControllers has
 * to run before Play. Each reported action lets one side's waiting attackers fire once the other
 * side is no longer busy, and an Attack makes enemies play their queued TakeHit or Death. When
 * every queue is empty after an action other than Run, FinishSubBattle sets the final counts and
 * raises OnFinish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Views.Base.Common.Misc;
using UnityEngine;
using Assets.Views.Common.Utils;
using Object = UnityEngine.Object;
using Assets.ViewModel.Base.Common.Animations;

namespace Assets.Views.Base.Common.Animations
{
    public class SubBattleController : MonoBehaviour
    {
        /// <summary>
        /// Schedule stores these values as ints, so reordering the members changes the meaning of
        /// every existing schedule.
        /// </summary>
        public enum AnimationState
        {
            Idle = 0,
            Run,
            Attack,
            Fatality,
            TakeHit,
            Death
        }

        /// <summary>
        /// Only decides which side LeftUnits and RightUnits return; OnAction always works with the
        /// attacker and defender lists directly.
        /// </summary>
        public bool YouIsAttacker;

        public readonly List<ScheduledUnit> AttackerUnits = new List<ScheduledUnit>();
        public readonly List<ScheduledUnit> DefenderUnits = new List<ScheduledUnit>();

        public List<ScheduledUnit> LeftUnits
        {
            get { return YouIsAttacker ? AttackerUnits : DefenderUnits; }
        }

        public List<ScheduledUnit> RightUnits
        {
            get { return YouIsAttacker ? DefenderUnits : AttackerUnits; }
        }

        /// <summary>
        /// Set by FinishSubBattle and cleared by InitAndPlay; while it is set, OnAction ignores
        /// every callback.
        /// </summary>
        private bool _finished;

        public event Action OnFatality;

        public event Action OnFinish;

        public event Action OnRefreshUi;

        /// <summary>
        /// Adds OnAction once per call, so calling this twice processes each reported action twice.
        /// </summary>
        public void SubscribeAllControllers()
        {
            foreach (var unit in AttackerUnits)
                unit.Unit.OnActionEvent += OnAction;
            foreach (var unit in DefenderUnits)
                unit.Unit.OnActionEvent += OnAction;
        }

        [ContextMenu("Init and Play")]
        public void InitAndPlay()
        {
            if (AttackerUnits == null || DefenderUnits == null)
                return;

            //On battle restart
            _finished = false;
            Play();
        }

        public void Play()
        {
            // Union compares ScheduledUnit by reference, so a unit that sits in both lists is
            // started only once.
            foreach (var unit in AttackerUnits.Union(DefenderUnits))
            {
                unit.Unit.LookAtEnemies();
                CheckAndPlayFirst(unit);
            }
        }

        /// <summary>
        /// Only a leading Run starts at once. TakeHit and Death wait for an enemy Attack, Attack
        /// and Fatality wait for OnAction, and an empty queue reads as Idle, which does nothing.
        /// </summary>
        private void CheckAndPlayFirst(ScheduledUnit scheduledUnit)
        {
            var action = scheduledUnit.FirstAction;

            if (action == AnimationState.TakeHit || action == AnimationState.Death)
                return;

            if(action == AnimationState.Run)
                scheduledUnit.ExecuteAndRemoveFirst();
        }

        public void OnAction(BattleUnitAnimationController sender, AnimationState action)
        {
            //Если бой завершен - игнорируем animation finish колбэки, которыми могут себя скастить юниты с 
            //частично не отыгравшим расписанием анимации
            if(_finished) return;

            if (OnRefreshUi != null)
                OnRefreshUi();

            // If the sender is in neither list, ownerScheduledUnit stays null and the sender is
            // treated as a defender.
            var ownerScheduledUnit = AttackerUnits.FirstOrDefault(unit => unit.Unit == sender);
            var isLeft = ownerScheduledUnit != null;

            if (!isLeft)
                ownerScheduledUnit =
                    DefenderUnits.FirstOrDefault(
                        unit => unit.Unit == sender);

            var selfUnitsList = isLeft ? AttackerUnits : DefenderUnits;
            var enemyUnitList = isLeft ? DefenderUnits : AttackerUnits;

            // True when no enemy is in the Attack, Fatality or Run state and none has Fatality as
            // its next step. For example, one enemy running makes this false.
            var enemyIsIdle = enemyUnitList.FirstOrDefault(controller =>
                controller.Unit.State == AnimationState.Attack ||
                controller.Unit.State == AnimationState.Fatality ||
                controller.Unit.State == AnimationState.Run ||
                controller.FirstAction == AnimationState.Fatality) == null;
            var selfIsIdle = selfUnitsList.FirstOrDefault(controller =>
                controller.Unit.State == AnimationState.Attack ||
                controller.Unit.State == AnimationState.Fatality ||
                controller.Unit.State == AnimationState.Run ||
                controller.FirstAction == AnimationState.Fatality) ==
                             null;

            switch (action)
            {
                case AnimationState.Run:
                case AnimationState.TakeHit:
                case AnimationState.Death:
                {
                    // The two sides take turns: when the own side is no longer busy, each idle
                    // enemy whose next step is Attack or Fatality starts it. Both blocks can fire
                    // in the same call.
                    if (selfIsIdle)
                    {
                        foreach (var unit in enemyUnitList.Where(unit => unit.Unit.State == AnimationState.Idle &&
                                                                         (unit.FirstAction == AnimationState.Attack ||
                                                                          unit.FirstAction == AnimationState.Fatality)))
                        {
                            unit.ExecuteAndRemoveFirst();
                        }
                    }
                    if (enemyIsIdle)
                    {
                        foreach (var unit in selfUnitsList.Where(unit => unit.Unit.State == AnimationState.Idle &&
                                                                         (unit.FirstAction == AnimationState.Attack ||
                                                                          unit.FirstAction == AnimationState.Fatality)))
                            unit.ExecuteAndRemoveFirst();
                    }
                    break;
                }
                case AnimationState.Attack:
                    // Does not check the enemy's current state; the step is dequeued and its
                    // queued loss is applied in ExecuteAndRemoveFirst.
                    foreach (var unit in enemyUnitList.Where(unit => unit.FirstAction == AnimationState.TakeHit ||
                                                                     unit.FirstAction == AnimationState.Death))
                        unit.ExecuteAndRemoveFirst();
                    break;
                case AnimationState.Fatality:
                    // A fatality is followed by the owner's queued Run, if there is one, before
                    // listeners are told.
                    if (ownerScheduledUnit != null && ownerScheduledUnit.FirstAction == AnimationState.Run)
                        ownerScheduledUnit.ExecuteAndRemoveFirst();
                    if(OnFatality != null) OnFatality();
                    break;
            }

            // Covers both sides, so the fight ends only when every queue is empty.
            var hasMoreActions = selfUnitsList.Union(enemyUnitList).FirstOrDefault(unit => unit.Schedule.Count > 0) != null;

            if (hasMoreActions)
                return;

            // A Run that empties the last queue does not end the fight; the next non-Run report
            // does.
            if(action != AnimationState.Run)
                FinishSubBattle();
        }

        public void FinishSubBattle()
        {
            _finished = true;
            foreach (var unit in AttackerUnits.Union(DefenderUnits))
            {
                // Final count after all losses. For example, Health 10 and Loses 4 give 6: a unit
                // still showing 8 snaps to 6 with TakeHit, and Loses 10 gives 0 and Death.
                var delta = unit.Config.Health - unit.Config.Loses;

                // Only units that still have losses that were never shown, and whose count
                // differs, are corrected.
                if (unit.Config.RoundsLoses.Count > 0 && delta != unit.Unit.CurrentCount)
                {
                    unit.Unit.CurrentCount = delta;
                    unit.Unit.SetState(delta == 0
                        ? AnimationState.Death
                        : AnimationState.TakeHit);
                }
            }

            if (OnRefreshUi != null)
                OnRefreshUi();

            if (OnFinish != null)
                OnFinish();
        }

        /// <summary>
        /// Each unit gets its own new list of the opposing controllers, so later changes to one
        /// list do not affect the others.
        /// </summary>
        public void SetEnemiesList()
        {
            foreach (var scheduledUnit in AttackerUnits)
                scheduledUnit.Unit.Enemies =
                    DefenderUnits.Select(scheduledUnit1 => scheduledUnit1.Unit).ToList();

            foreach (var scheduledUnit in DefenderUnits)
                scheduledUnit.Unit.Enemies =
                    AttackerUnits.Select(scheduledUnit1 => scheduledUnit1.Unit).ToList();
        }

        public class ScheduledUnit
        {
            public BattleUnitAnimationController Unit;
            public BattleContext.BattleUnitConfig Config;

            [EnumForInteger(typeof(AnimationState))]
            public List<int> Schedule = new List<int>();

            /// <summary>
            /// Returns Idle for an empty queue, so an empty queue cannot be told apart from a
            /// queued Idle.
            /// </summary>
            public AnimationState FirstAction
            {
                get
                {
                    if (Schedule.Count > 0)
                        return (AnimationState)Schedule[0];

                    return AnimationState.Idle;
                }
            }

            public void ExecuteAndRemoveFirst()
            {
                if (Schedule.Count == 0)
                    return;

                var first = FirstAction;

                // A hit consumes the oldest queued loss. For example, count 10 with RoundsLoses
                // [3,2] becomes 7, and the list becomes [2].
                if (first == AnimationState.TakeHit || 
                    first == AnimationState.Death)
                {
                    if (Config.RoundsLoses.Count > 0)
                    {
                        Unit.CurrentCount -= Config.RoundsLoses[0];
                        Config.RoundsLoses.RemoveAt(0);
                    }
                }

                Unit.SetState(first);
                Schedule.RemoveAt(0);
            }

            /// <summary>
            /// Takes the newest queued loss instead of the oldest. For example, count 5 with
            /// RoundsLoses [2,5] drops to 0, and the unit plays Death.
            /// </summary>
            public void ExecuteFatalityDamage()
            {
                var index = Config.RoundsLoses.Count - 1;

                if (index == -1)
                    return;

                Unit.CurrentCount -= Config.RoundsLoses[index];
                Config.RoundsLoses.RemoveAt(index);

                // An idle survivor flinches; a unit whose count reaches zero or below is switched
                // to Death whatever its state.
                if (Unit.State == AnimationState.Idle && Unit.CurrentCount > 0)
                    Unit.SetState(AnimationState.TakeHit);

                if (Unit.CurrentCount <= 0)
                    Unit.SetState(AnimationState.Death);
            }
        }
    }
}
