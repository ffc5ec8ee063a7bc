/*
 * Moves the attached object vertically to follow the tech tree's scroll offset, then adds a tilt
 * offset to its world position every frame. Start finds the TechTreeElementCount in the scene and
 * derives the scroll range from its element count. Update feeds that counter's CurrentOffset
 * through ParallaxHelper.MoveObject and keeps only the resulting y.
 */
using UnityEngine;

public class ScientificCenterParallax : MonoBehaviour
{
    public Vector2 maxXAndY;

    public Vector2 minXAndY;

    public float ElementSize = 349.0f;

    private Transform _gameObjectTransform;
    private Vector3 _TiltOffset;

    private Vector2 _previousTiltOffset;
    private Vector2 _positionRange;

    private Vector3 _originalOffset;

    private Vector3 _prevTargetPos = new Vector3();

    public TechTreeElementCount techCountObject;

    public Vector2 TiltOffsetCoeficient = new Vector2(3f, 3f);

    public Vector2 SideOffset = new Vector2(0f, 300f);

    private void Start()
    {
        techCountObject = (TechTreeElementCount) FindObjectOfType(typeof (TechTreeElementCount));

        // The range height is the element count times ElementSize: 10 elements at 349 give 3490,
        // against a fixed width of 900.
        _positionRange = ParallaxHelper.CalculateRange(new Vector2(900f, techCountObject.ElementCount*ElementSize), 1f);
        _gameObjectTransform = gameObject.transform;
        _originalOffset = _gameObjectTransform.localPosition;
    }

    private void Update()
    {
        _prevTargetPos.y = techCountObject.CurrentOffset;
        var movedPosition = ParallaxHelper.MoveObject(ref _prevTargetPos, _positionRange,
            1f, 1f, _gameObjectTransform.localScale.x, SideOffset,
            _originalOffset, minXAndY, maxXAndY);

        _gameObjectTransform.localPosition =
            new Vector3(_gameObjectTransform.localPosition.x, movedPosition.y, _gameObjectTransform.localPosition.z);

        _gameObjectTransform.position = ParallaxHelper.Tilt(ref _TiltOffset,
            ref _previousTiltOffset, TiltOffsetCoeficient, 1f, 
            _gameObjectTransform.position);
    }
}
