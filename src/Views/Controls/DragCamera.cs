/*
 * Extends NGUI's UIDragCamera. Axis flags can zero parts of a drag, and drags and presses are
 * dropped while two or more touches are down, so a pinch does not also pan. Drag, press and
 * drag-finished events go out to listeners. MoveCameraWithTweener tweens the sector camera to a
 * point, with a duration that grows with the log of the distance. A coroutine keeps the camera
 * inside its bounds while it moves. When the tween ends, it can apply a target zoom and then runs
 * a callback.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Views.Controls
{
    [AddComponentMenu("Braredex/View/Controls/Drag Camera")]
    public class DragCamera : UIDragCamera
    {
        public delegate void OnCameraPress(bool isPressed);

        public event Action OnCameraDrag;
        public event Action OnCameraPressed;
        public event Action OnCameraDragFinished;

        private const float MinMovingTime = 0.1f;
        public TweenPosition CameraTweener;
        public Camera SectorCamera;

        private bool _multiTouchEnabled;
        private bool _moving;

        public bool EnableX = true;
        public bool EnableY = true;

        /// <summary>
        /// Public entry points let other code feed drag and press input through the same filtering.
        /// </summary>
        public void Drag(Vector2 delta)
        {
            OnDrag(delta);
        }

        public void Press(bool isPressed)
        {
            OnPress(isPressed);
        }

        protected override void OnDrag(Vector2 delta)
        {
            if (!EnableX)
            {
                delta.x = 0;
            }
            if (!EnableY)
            {
                delta.y = 0;
            }

            // While multi-touch is on, drags are dropped entirely, including the OnCameraDrag
            // event.
            if (_multiTouchEnabled) return;

            if (OnCameraDrag != null)
            {
                OnCameraDrag();
            }
            base.OnDrag(delta);
        }

        protected override void OnPress(bool isPressed)
        {
            // The multi-touch flag is updated first, so a press that brings in a second finger
            // never reaches the base class.
            ReenableMultiTouch(isPressed);
            if (OnCameraPressed != null && isPressed)
            {
                OnCameraPressed();
            }

            if (_multiTouchEnabled) return;

            base.OnPress(isPressed);

            // Releasing the camera ends a drag.
            if (!isPressed && OnCameraDragFinished != null)
            {
                OnCameraDragFinished();
            }
        }

        /// <summary>
        /// Exactly one touch on press turns multi-touch off. Two or more touches turn it on. A
        /// release with no touches left turns it off. In any other case the flag is kept: a release
        /// with one finger still down leaves dragging blocked until that finger is lifted and
        /// pressed again.
        /// </summary>
        private void ReenableMultiTouch(bool pressed)
        {
            if (Input.touchCount == 1 && pressed)
            {
                _multiTouchEnabled = false;
                
            }
            else if (Input.touchCount >= 2)
            {
                _multiTouchEnabled = true;
            }
            else if (!pressed && Input.touchCount == 0)
            {
                _multiTouchEnabled = false;
            }
        }

        /// <summary>
        /// With tweenZoom the camera's CameraZoom ends the move at targetZoom.
        /// </summary>
        public void MoveCameraWithTweener(Vector3 position, Action callback, bool tweenZoom = false, float targetZoom = 1f)
        {
            if (SectorCamera == null || CameraTweener == null) return;
            _moving = true;

            var currentPosition = SectorCamera.transform.localPosition;
            //calculating moving time
            var movingDistance =
                Math.Sqrt(
                    Math.Pow(position.x - currentPosition.x, 2) + Math.Pow(position.y - currentPosition.y, 2));

            // The duration is the log base 1500 of the distance. For example, 1500 units take 1 s
            // and 150 take about 0.69 s. Distances of 1 or less give 0 or a negative value, which
            // is raised to 0.1 s.
            var movingTime = (float)Math.Log(movingDistance, 1500);
            if (movingTime < MinMovingTime)
            {
                movingTime = MinMovingTime;
            }


            // The coroutine is started before the tween and checks _moving each frame until the
            // tween's finish handler clears it.
            StartCoroutine(Move());
            
            TweenPosition.Begin(SectorCamera.gameObject, movingTime, position, CameraTweener.animationCurve)
                .SetOnFinished(() =>
                                   {
                                       _moving = false;
                                       draggableCamera.ConstrainToBounds(true);
                                       // The zoom change runs only after the move has finished and
                                       // the camera has been constrained.
                                       if (tweenZoom)
                                       {
                                           var zoom = SectorCamera.GetComponent<CameraZoom>();
                                           if (zoom != null) zoom.PerformZoomChange(targetZoom);
                                       }
                                       if (callback != null) callback();
                                   });
        }

        private IEnumerator Move()
        {
            Vector3 startPos = SectorCamera.transform.localPosition;
            while (_moving)
            {
                if (SectorCamera.transform.localPosition != startPos)
                {
                    startPos = SectorCamera.transform.localPosition;
                    // When the bounds check pulls the camera back, any remaining drag motion is
                    // stopped as well.
                    if (draggableCamera.ConstrainToBounds(true))
                    {
                        draggableCamera.StopDragByConstrain();
                    }
                }
                yield return null;
            }
            // After the move, remaining drag motion is stopped and the camera is constrained a
            // final time.
            draggableCamera.StopDragByConstrain();
            draggableCamera.ConstrainToBounds(true);
        }
    }
}
