/*
 * Turns drag deltas between a press and a release into at most one swipe per release along the
 * chosen axis. OnPress(true) records the start time and resets the accumulated distance. OnDrag
 * adds the axis part of each delta and sets the direction from the sign of the total.
 * OnPress(false) raises the swipe when CanSwipe accepts the gesture. Subclasses react by
 * overriding OnSwiped, and other components by listening to the Swiped event.
 */
using System;
using System.Runtime.CompilerServices;
using Assets.Views.Base.Common.Misc.Managing;
using UnityEngine;
using Assets.Views.Common.Utils;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    public class SwipeController : InstantiateInitBehaviour
    {
        public enum Movements
        {
            Horizontal,
            Vertical
        }

        public enum Directions
        {
            Up,
            Down,
            Left,
            Right
        }

        public delegate void SwipeDelegate(Directions direction);

        public event SwipeDelegate Swiped;
        
        /// <summary>
        /// Minimum travel for a quick flick to count, in the same units as the drag deltas.
        /// </summary>
        private const float NotSwipeDistance = 5;

        public float MinTimeResponseValue = 0.3f;
        /// <summary>
        /// Protected so that subclasses can change the slow-swipe threshold for each gesture.
        /// </summary>
        protected float MinDistanceResponseValue = 40;

        protected Directions Direction { get; private set; }
        public Movements Movement;

        private float _swipeTime;
        private float _distance;

        public virtual void OnDrag(Vector2 delta)
        {
            _distance += Movement == Movements.Horizontal ? delta.x : delta.y;
            if (Movement == Movements.Horizontal)
            {
                // A total of exactly zero counts as Left, or as Down on the vertical axis.
                Direction = _distance > 0 ? Directions.Right : Directions.Left;
            }
            else
            {
               Direction = _distance > 0 ? Directions.Up : Directions.Down;
            }
        }

        public virtual void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                _swipeTime = Time.time;
                _distance = 0;
            }
            else if(CanSwipe())
            {
                RaiseSwiped(Direction);
            }
        }

        public virtual void OnSwiped(Directions direction)
        {
        }

        private void RaiseSwiped(Directions direction)
        {
            // The distance is cleared before notifying, so CanSwipe returns false until new drags
            // arrive.
            _distance = 0;
            OnSwiped(Direction);
            if (Swiped != null)
            {
                Swiped(direction);
            }
        }

        protected bool CanSwipe()
        {
            var absDistance = Math.Abs(_distance);
            var correctDirection = Movement == Movements.Horizontal
                    ? (Direction == Directions.Right || Direction == Directions.Left)
                    : (Direction == Directions.Up || Direction == Directions.Down);

            // A gesture counts if it is released within MinTimeResponseValue seconds and is longer
            // than 5, or if it is longer than MinDistanceResponseValue at any speed. With the
            // defaults, 30 units in 0.2 s is a swipe, 30 units in 0.5 s is not, and 50 units is a
            // swipe at any speed.
            return correctDirection
                   && (Time.time - _swipeTime <= MinTimeResponseValue && absDistance > NotSwipeDistance
                       || absDistance > MinDistanceResponseValue);
        }
    }
}
