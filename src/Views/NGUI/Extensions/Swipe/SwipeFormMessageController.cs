/*
 * Turns a quick horizontal flick anywhere on the screen into a click on one of two bound click
 * handlers. The start point and time are recorded when a single touch begins. When that touch
 * ends, the gesture is checked, and if it passes, a leftward move clicks Left and a rightward move
 * clicks Right.
 */
using System;
using Assets.Views.Common.Binding.Commands;
using OnClickBinding = Assets.Views.Common.Binding.Commands.NguiOnClickBinding;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    public class SwipeFormMessageController : MonoBehaviour
    {
        private const float MinSwipeTime = 0.5f;

        public OnClickBinding Left;
        public OnClickBinding Right;

        private IUIClick _left;
        private IUIClick _right;

        private Vector3 _touchPosition;
        private float _touchTime;
        private int minSwipeDist;

        private void Start()
        {
            _left = Left;
            _right = Right;
            // One fifth of the screen width: a width of 1080 pixels gives a minimum travel of 216.
            minSwipeDist = Screen.width / 5;
        }

        private void Update()
        {
            if (Input.touchCount == 1)
            {
                var touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Began)
                {
                    _touchPosition = Input.GetTouch(0).position;
                    _touchTime = Time.time;
                    return;
                }
            }

            // Reacts only when exactly one touch is present as it ends.
            if (Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    OnButtonUp();
                }
            }
        }

        private void OnButtonUp()
        {
            var gestureEvent = Input.GetTouch(0).position;
            var moveWitdh = Math.Abs(_touchPosition.x - gestureEvent.x);
            var moveHeight = Math.Abs(_touchPosition.y - gestureEvent.y);

            // Rejects mostly vertical moves; equal horizontal and vertical travel still passes.
            if (moveWitdh < moveHeight)
            {
                return;
            }

            // This is the straight-line length, including any vertical part. For example, a touch
            // from (100,500) to (400,540) has width 300 against height 40 and a distance of about
            // 302.7, so it passes a minimum of 216 if it took 0.5 s or less.
            var dist = Vector3.Distance(_touchPosition, gestureEvent);
            if (dist < minSwipeDist)
            {
                return;
            }

            var time = Time.time - _touchTime;
            if (time > MinSwipeTime)
            {
                //long tap
                return;
            }

            if (_touchPosition.x > gestureEvent.x)
            {
                _left.Click();
            }
            else
            {
                _right.Click();
            }
        }
    }
}
