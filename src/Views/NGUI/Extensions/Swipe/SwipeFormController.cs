/*
 * Detects edge swipes on the form layer by reading touches directly each frame. A press near a
 * screen edge picks the axis and sets the slow-swipe threshold to half the screen along that axis.
 * A coroutine then feeds the touch movement of each frame into the base swipe detection until
 * release. A right swipe that started at the left edge opens the previous form, and a downward
 * swipe from the top edge closes the form when UseVerticalSwipe is set. Nothing happens while form
 * animation is disabled in the app settings.
 */
using System.Collections;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;
using Assets.ViewModel;
using Assets.ViewModel.Common.Navigation;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    public class SwipeFormController : SwipeController
    {
        public bool UseVerticalSwipe;
        public int ResponceSpaceInPercentage = 4;

        private float _responceSpace = 35;

        protected override void OnStarting()
        {
            var rootSize = AppViewModel.Layers.GetRootSize(LayerId.Forms);
            _height = rootSize.y;
            _width = rootSize.x;
            // The edge band is a share of the form layer width: a width of 1080 at 4 percent gives
            // 43.2.
            _responceSpace = _width * ResponceSpaceInPercentage / 100.0f;
        }

        private float _height;
        private float _width;
        private Vector2 _touchPosition;
        private Directions _touchBorder;
        private bool _isTouched;

        public void Update()
        {
            // Returning here means no presses or releases are detected at all.
            if (!Assets.Views.AppViewBase.Instance.Settings.EnableFormAnimation)
            {
                return;
            }

            if (Input.touchCount == 1)
            {
                var touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Began)
                {
                    // The start point is stored before OnPress because OnPress uses it to find the
                    // edge.
                    _touchPosition = Input.GetTouch(0).position;
                    OnPress(true);
                    return;
                }
            }

            if (_isTouched)
            {
                // A release is a lifted or cancelled touch, or no touch at all; the count is
                // checked first so GetTouch(0) is never called with zero touches.
                if (Input.touchCount == 0 || Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    OnPress(false);
                }
            }
        }

        public override void OnPress(bool isPressed)
        {
            _isTouched = isPressed;
            if (isPressed)
            {
                // Edges are tested in the order left, right, bottom, top, so a corner touch counts
                // as left or right. Touch y grows upward, so a small y means the bottom edge.
                if (_touchPosition.x < _responceSpace)
                {
                    _touchBorder = Directions.Left;
                }
                else if (_touchPosition.x > _width - _responceSpace)
                {
                    _touchBorder = Directions.Right;
                }
                else if (_touchPosition.y < _responceSpace)
                {
                    _touchBorder = Directions.Down;
                }
                else if (_touchPosition.y > _height - _responceSpace)
                {
                    _touchBorder = Directions.Up;
                }
                else
                {
                    // A press away from every edge still resets time and distance but starts no
                    // drag coroutine, so the distance stays zero and the release cannot swipe.
                    base.OnPress(true);
                    return;
                }

                Movement = _touchBorder == Directions.Left ||  _touchBorder == Directions.Right
                    ? Movements.Horizontal
                    : Movements.Vertical;

                // Slow swipes must cover half the screen; quick flicks only need the base class's
                // small minimum.
                MinDistanceResponseValue = Movement == Movements.Horizontal ? _width / 2 : _height / 2;
                StartCoroutine(DragHandler());
            }

            base.OnPress(isPressed);
        }

        public virtual IEnumerator DragHandler()
        {
            while (_isTouched)
            {
                // Each step sends the movement since the previous frame and makes the current
                // point the new reference. The loop ends when OnPress(false) clears _isTouched.
                var delta = Input.GetTouch(0).position;
                var pos = delta;
                delta -= _touchPosition;
                _touchPosition = pos;

                OnDrag(delta);
                yield return new WaitForEndOfFrame();
            }
        }

        public override void OnSwiped(Directions direction)
        {
            switch (direction)
            {
                case Directions.Down:
                    // Requiring the matching start edge ignores swipes that begin elsewhere on the
                    // screen.
                    if (_touchBorder == Directions.Up && UseVerticalSwipe)
                    {
                        AppViewModel.Forms.Close();
                    }
                    break;
                case Directions.Right:
                    if (_touchBorder == Directions.Left)
                    {
                        AppViewModel.Forms.OpenPrevious();
                    }
                    break;
            }            
        }

    }
}
