/*
 * Scales a widget's top and bottom anchor offsets by the camera zoom and then re-clamps the
 * draggable camera to the widget's bounds. Start seeds the zoom from the camera's orthographic
 * size, and OnCameraZoomed reapplies the anchors when the zoom changes.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Sector
{
    public class SectorCameraDynamicConstrain : MonoBehaviour
    {
        public UIWidget TargetWidget;
        public UIDraggableCamera TargetCamera;
        public int TopConstrain = 300;
        public int BottomConstrain = -300;

        private float _prevCameraZoom = 1;

        protected void Start()
        {
            if (TargetCamera != null)
            {
                _prevCameraZoom = TargetCamera.camera.orthographicSize;
                UpdateWidgetAnchors(_prevCameraZoom);
            }
        }

        protected void OnCameraZoomed(CameraZoom targetZoom)
        {
            // Zoom changes under 0.0001 are ignored so the camera is not re-clamped for tiny
            // drifts.
            if (targetZoom == null || Math.Abs(_prevCameraZoom - targetZoom.Zoom) < 0.0001f)
            {
                return;
            }

            _prevCameraZoom = targetZoom.Zoom;
            UpdateWidgetAnchors(targetZoom.Zoom);
        }

        protected void UpdateWidgetAnchors(float scale)
        {
            if (TargetWidget == null)
            {
                return;
            }

            // Offsets grow with zoom; at zoom 1.5 the defaults become -450 and 450.
            TargetWidget.bottomAnchor.absolute = (int)(BottomConstrain * scale);
            TargetWidget.topAnchor.absolute = (int)(TopConstrain * scale);

            if (TargetCamera != null)
            {
                // The camera is clamped again so it stays inside the resized bounds.
                TargetCamera.ConstrainToBounds(true);
            }
        }
    }
}
