/*
 * Extends swipe detection so that the dragged Container follows the finger along the movement
 * axis. On release it either hands the swipe to OnSwiped or tweens the container to
 * DestinationPosition. Subclasses choose the destination. They react when the move finishes
 * through OnFinishUpdatePosition, which runs after a tween or at once when no tween is needed.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    public class SwipeMoveController : SwipeController
    {
        public Transform Container;
        public TweenPosition Tweener;

		protected virtual Vector3 DestinationPosition
        {
            get { return Vector3.zero; }
        }

        public override void OnDrag(Vector2 delta)
        {
            base.OnDrag(delta);

            if (Container == null)
            {
                return;
            }

            var position = new Vector3(
                Container.localPosition.x + (Movement == Movements.Horizontal ? delta.x : 0),
                Container.localPosition.y + (Movement == Movements.Vertical ? delta.y : 0),
                0);

            Container.localPosition = position;
        }

        public virtual void UpdatePosition()
        {
            if (Container != null && Tweener != null && MustUpdate())
            {
                // TweenPosition.Begin moves the container from where the drag left it, using the
                // assigned Tweener's duration and curve.
                TweenPosition.Begin(Container.gameObject, Tweener.duration, DestinationPosition, Tweener.animationCurve)
                    .AddOnFinished(OnFinishUpdatePosition);
            }
            else
            {
                OnFinishUpdatePosition();
            }
        }

        public override void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                base.OnPress(true);
            }
            else
            {
                if (CanSwipe())
                {
                    // Unlike the base class, this path calls OnSwiped directly, so the Swiped
                    // event is not raised.
                    OnSwiped(Direction);
                }
                else
                {
                    // A release that is not a swipe moves the container back to the destination.
                    UpdatePosition();
                }
            }
        }

        protected virtual void OnFinishUpdatePosition()
        {
        }


        protected bool MustUpdate()
        {
            float l = Movement == Movements.Horizontal
                ? Container.localPosition.x - DestinationPosition.x
                : Container.localPosition.y - DestinationPosition.y;

            // Only the movement axis is compared, and any nonzero gap, however small, starts a
            // tween.
            return Mathf.Abs(l) > 0;
        }
    }
}
