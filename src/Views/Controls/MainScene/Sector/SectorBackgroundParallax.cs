/*
 * Makes a background layer follow and scale with the sector camera. Each frame where the camera's
 * local position changed, it recomputes the layer scale from the camera zoom. It then moves the
 * layer through ParallaxHelper.MoveObject within a range derived from the sector size and the
 * camera's orthographic size. A tilt offset from ParallaxHelper.Tilt is then applied to the world
 * position on every frame.
 */
using Assets.ViewModel.Controls.MainScene.Sector;
using Assets.Views.Controls.MainScene.Sector;
using Assets.Views.Popups;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Sector
{
public class SectorBackgroundParallax : MonoBehaviour
{
    /// <summary>
    /// Layer scale reached when the camera is at CameraZoom.MaxZoom.
    /// </summary>
    public float MaxScale = 2.0f;
    public Vector2 SideOffset = new Vector2(3.0f, 3.0f);
    public Vector2 TiltOffsetCoeficient = new Vector2(3.0f, 3.0f);
    public Vector2 maxXAndY;
    public Vector2 minXAndY;
    public Camera Target;
    public Vector2 SectorSize;

    private CameraZoom _targetZoom;
    private Transform _targetTransform;
    private Transform _gameObjectTransform;

    /// <summary>
    /// Last scale computed by CheckCameraScale; MoveObject and Tilt both use it.
    /// </summary>
    private float _currentScale;
    /// <summary>
    /// Passed by ref to MoveObject, which may adjust it.
    /// </summary>
    private Vector3 _prevCameraPos;
    private Vector2 _positionRange;
    private Vector3 _originalOffset;
    /// <summary>
    /// Tilt state carried between frames; it starts at the layer's world position.
    /// </summary>
    private Vector3 _TiltOffset;
    private Vector2 _previousTiltOffset;


    protected void Start()
    {
        _targetTransform = Target.transform;
        _targetZoom = Target.GetComponent<CameraZoom>();
        _gameObjectTransform = gameObject.transform;
        _TiltOffset = _gameObjectTransform.position;
        _originalOffset = _gameObjectTransform.localPosition;
        _currentScale = _gameObjectTransform.localScale.x;

        _prevCameraPos = _targetTransform.localPosition;

        // Computed once from the starting orthographic size, so later changes to the camera size
        // do not change the range.
        _positionRange = ParallaxHelper.CalculateRange(SectorSize, Target.orthographicSize);

        // Scale is set first so the first placement uses the scale for the current zoom.
        CheckCameraScale();
        _prevCameraPos = _targetTransform.localPosition;
        _gameObjectTransform.localPosition = ParallaxHelper.MoveObject(ref _prevCameraPos, _positionRange, MaxScale, _currentScale,
                                                                       _gameObjectTransform.localScale.x, SideOffset,
                                                                       _originalOffset, minXAndY, maxXAndY);
    }

    protected void Update()
    {
        // Repositioning is skipped while the camera stands still; only a change in local position
        // triggers it.
        if (_targetTransform.localPosition != _prevCameraPos)
        {
            CheckCameraScale();
            _prevCameraPos = _targetTransform.localPosition;
            _gameObjectTransform.localPosition = ParallaxHelper.MoveObject(ref _prevCameraPos, _positionRange, MaxScale,
                                                                           _currentScale, _gameObjectTransform.localScale.x,
                                                                           SideOffset, _originalOffset, minXAndY, maxXAndY);
        }

        // Tilt runs every frame, even when the camera has not moved.
        _gameObjectTransform.position = ParallaxHelper.Tilt(ref _TiltOffset, ref _previousTiltOffset, TiltOffsetCoeficient, _currentScale,
                                                            _gameObjectTransform.position);
    }

    private void CheckCameraScale()
    {
        // Maps zoom linearly so zoom 1 gives scale 1 and MaxZoom gives MaxScale. For example,
        // MaxScale 2, MaxZoom 3 and Zoom 2 give 1/2 × 1 + 1 = 1.5.
        _currentScale = (MaxScale - 1) / (_targetZoom.MaxZoom - 1) * (_targetZoom.Zoom - 1) + 1;
        _gameObjectTransform.localScale = new Vector3(_currentScale, _currentScale, _currentScale);
    }
}
}
