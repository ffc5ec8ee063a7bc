/*
 * Scales an object, and can shift its x position, to follow the camera zoom. Listeners receive
 * OnCameraZoomed calls. The zoom is normalized into 0..1 over the camera's range, raised to Power,
 * and mapped linearly from MinScale to MaxScale. For example, range 1..2, Zoom 1.5 and Power 4
 * give 0.0625, so the scale is 1 + 0.1 × 0.0625 = 1.00625 times the original. The last zoom is
 * remembered and applied again on Start and on each later enable.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Views.Controls
{
    // Sets the object scale and relative position according to current zoom level and settings
    public class CameraZoomStaticScale : MonoBehaviour, ICameraZoomListener
    {
        public float MinScale = 1f;       // Scale value for CameraZoom.MinZoom
        public float MaxScale = 1.1f;     // For CameraZoom.MaxZoom
        public float Power = 4f;          // Power of the equiation = k*(zoom-MinZoom)^Power

        public bool AddMoving;            // Whether scaling should consider relative position change
        public float MoveCoefficient;

        [SerializeField]
        private CameraZoom _currentZoom;

        // Memorized values to speed-up calculations
        private Vector3 _originalPosition;
        private Transform _currenTransform;
        private float? _cameraMinSize;
        private float? _cameraMaxSize;
        private Vector3 _originalScale;

        private bool _started;

        protected void OnEnable()
        {
            if (_started) RaiseZoomed();
        }

        protected void Awake()
        {
            if (_currenTransform == null) _currenTransform = transform;
        }

        protected void Start()
        {
            // Applies the serialized zoom reference, if one is set, before _started lets OnEnable
            // do so.
            RaiseZoomed();
            _started = true;
        }

        public void OnCameraZoomed(CameraZoom zoom)
        {
            // While disabled, the zoom is only remembered; OnEnable applies it later.
            if (!enabled || _currenTransform == null)
            {
                _currentZoom = zoom;
                return;
            }

            // The zoom range and the original scale and position are captured once, at the first
            // zoom applied, and are reused from then on.
            if (!_cameraMinSize.HasValue || !_cameraMaxSize.HasValue)
            {
                _cameraMinSize = zoom.MinZoom;
                _cameraMaxSize = zoom.MaxZoom;
                _originalScale = _currenTransform.localScale;
                _originalPosition = _currenTransform.localPosition;
            }

            float valueNormalized = (zoom.Zoom - _cameraMinSize.Value)/(_cameraMaxSize.Value - _cameraMinSize.Value);

            float pvalue = Mathf.Pow(valueNormalized, Power);
            float scale = (MaxScale - MinScale)*pvalue + MinScale;
            transform.localScale = _originalScale * scale;

            if (AddMoving)
            {
                // At scale 1 the log is 0, so mRaw is 1 and x keeps its original value. Larger
                // scales divide x further, depending on MoveCoefficient.
                var mRaw = Mathf.Log(scale, MoveCoefficient) + 1;
                transform.localPosition = new Vector3(_originalPosition.x/mRaw, _originalPosition.y, _originalPosition.z);
            }

            _currentZoom = zoom;
        }

        private void RaiseZoomed()
        {
            if (_currentZoom != null)
            {
                OnCameraZoomed(_currentZoom);
            }
        }
    }
}
