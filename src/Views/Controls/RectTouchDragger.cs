/*
 * Moves a UI rect by the frame's drag delta while exactly one touch is down. It moves the rect
 * only when no TargetView is assigned.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
    public class RectTouchDragger : MonoBehaviour
    {
        public UIPanel TargetView;
        public UIRect TargetRectToDrag;

        protected void Awake()
        {
            // The rect is required, so a missing one fails at startup and not later in Update.
            if (TargetRectToDrag == null)
            {
                throw new ArgumentException("Cannot init ScrollSprite: TargetRectToDrag is missing.");
            }
        }

        protected void Update()
        {
            // Multi-touch gestures and no touch are ignored.
            if (Input.touchCount != 1)
            {
                return;
            }

            var touch = Input.touches[0];
            var delta = touch.deltaPosition;

            if (delta == Vector2.zero)
            {
                return;
            }

            var currentPosition = TargetRectToDrag.transform.localPosition;

            if (TargetView == null)
            {
                // The touch delta is added to the local position unchanged, with z left as it was.
                TargetRectToDrag.transform.localPosition = currentPosition + new Vector3(delta.x, delta.y, 0);
                return;
            }
        }
    }
}
