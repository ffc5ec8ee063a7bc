/*
 * Zooms an orthographic camera and tells listeners about it. Zoom mirrors the camera's
 * orthographic size. A two-finger pinch in Update turns the change in finger distance into a new
 * zoom. PerformZoomChange clamps that zoom, applies it to the camera size and to the transform
 * scale, keeps the linked drag camera inside its bounds, and broadcasts OnCameraZoomed. The first
 * broadcast happens in Start, and another follows each later enable.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
    [RequireComponent(typeof(Camera))]
    public class CameraZoom : MonoBehaviour
    {
        public float Zoom = 1f;
        public float MinZoom = 1f;
        public float MaxZoom = 2f;
        public float TouchZoomSens = 0.1f;
        public float MouseWheelSens = 0.4f;

        public UIDraggableCamera DragToUpdate;
        public GameObject RootForBroadcasting;

        private Camera _nguiCamera;
        private bool _started;

        protected void Awake()
        {
            _nguiCamera = GetComponent<Camera>();
            if (_nguiCamera == null)
            {
                throw new InvalidOperationException("Cannot init ScrollCamera: no Camera compomemt");
            }
            // Zoom starts from the camera's current size, not from the field value, and is not
            // clamped here.
            Zoom = _nguiCamera.orthographicSize;
        }

        protected void OnEnable()
        {
            // The first OnEnable runs before Start, so the flag skips it and leaves the first
            // broadcast to Start.
            if (_started) BroadcastEvent();
        }

        protected void Start()
        {
            if (DragToUpdate != null)
            {
                DragToUpdate.ConstrainToBounds(true);
            }

            _started = true;
            BroadcastEvent();
        }

        protected void Update()
        {
            // Pinch
            if (Input.touchCount == 2)
            {
                // Store both touches.
                var touchZero = Input.GetTouch(0);
                var touchOne = Input.GetTouch(1);

                // Find the position in the previous frame of each touch.
                var touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                var touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                // Find the magnitude of the vector (the distance) between the touches in each frame.
                var prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                var touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                // Find the difference in the distances between each frame.
                var deltaMagnitudeDiff = touchDeltaMag - prevTouchDeltaMag;

                // ... change the orthographic size based on the change in distance between the touches.
                var changeSizeBy = deltaMagnitudeDiff * Time.deltaTime;

                // Spreading the fingers gives a positive difference and lowers Zoom. For example,
                // a 10 px spread in one frame with deltaTime 0.02 gives 0.2, times TouchZoomSens
                // 0.1 is 0.02, so Zoom goes from 1.5 to 1.48.
                float newZoom = Zoom - changeSizeBy * TouchZoomSens;
                PerformZoomChange(newZoom);
            }
        }

        public void PerformZoomChange(float newZoom)
        {
            // Changes under 0.001 are ignored. The check uses the unclamped value, so pushing past
            // a bound still sends the clamped zoom out again.
            if (Math.Abs(Zoom - newZoom) < 0.001)
            {
                return;
            }
            Zoom = Mathf.Clamp(newZoom, MinZoom, MaxZoom);
            _nguiCamera.orthographicSize = Zoom;
            transform.localScale = new Vector3(Zoom, Zoom, 1f);

            if (DragToUpdate != null)
            {
                // A smaller view area can leave the camera outside its drag bounds, so it is
                // pulled back in.
                DragToUpdate.ConstrainToBounds(true);
            }

            BroadcastEvent();
        }

        private void BroadcastEvent()
        {
            SendMessageToRoot(RootForBroadcasting, false);
        }

        /// <summary>
        /// Slow slightly, but provide child classes.
        /// </summary>
        public void SendMessageToRoot(GameObject root, bool includeInactive)
        {
            // With no root set, the broadcast covers this camera's own hierarchy.
            var target = root ?? gameObject;
            if (!includeInactive)
            {
                // BroadcastMessage reaches active objects only and calls any component with a
                // matching OnCameraZoomed method, not only interface implementers.
                target.BroadcastMessage("OnCameraZoomed", this, SendMessageOptions.DontRequireReceiver);
                return;
            }
            var components = target.GetComponentsInChildren(typeof (ICameraZoomListener), true);
            foreach (var comp in components)
            {
                var zoomView = comp as ICameraZoomListener;
                // Equals(null) also skips Unity components that are destroyed but still
                // referenced.
                if (zoomView == null || zoomView.Equals(null)) continue;
                zoomView.OnCameraZoomed(this);
            }
        }
    }
}
