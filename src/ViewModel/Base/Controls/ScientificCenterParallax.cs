/*
 * Moves the attached object each frame in parallax with a tech-tree scroll panel. Start finds the
 * TechTreeElementCount in the scene and computes the scroll range once from its element count.
 * Update copies the panel's current offset, takes only the y of ParallaxHelper.MoveObject's result
 * as the local height, and then applies tilt to the world position.
 */
using UnityEngine;

using Assets.Model.Base;
using Assets.Model;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Common.Misc;

namespace Assets.ViewModel.Base.Controls
{
    public class ScientificCenterParallax : MonoBehaviour
    {
        public TechTreeElementCount TechCountObject;

        public float ElementSize = 349;
        public Vector2 TiltOffsetCoeficient = new Vector2(3f, 3f);
        public Vector2 SideOffset = new Vector2(0, 300f);
        public Vector2 Max, Min;

        private Vector3 _prevTargetPos;
        private Transform _gameObjectTransform;
        private Vector3 _tiltOffset;
        private Vector2 _previousTiltOffset;
        private Vector2 _positionRange;
        private Vector3 _originalOffset;

        protected void Start()
        {
            // Any value assigned in the Inspector is overwritten. The scene must contain a
            // TechTreeElementCount, or Start throws NullReferenceException on the next line.
            TechCountObject = (TechTreeElementCount)FindObjectOfType(typeof(TechTreeElementCount));
            // The height is ElementCount times ElementSize, so 10 elements give 3490. It is
            // computed only here, so a count that TechTreeElementCount fills in later does not
            // change the range.
            _positionRange = ParallaxHelper.CalculateRange(new Vector2(900f, TechCountObject.ElementCount * ElementSize), 1f);
            _gameObjectTransform = gameObject.transform;
            _originalOffset = _gameObjectTransform.localPosition;
        }

        protected void Update()
        {
            _prevTargetPos.y = TechCountObject.CurrentOffset;

            var holdMove = ParallaxHelper.MoveObject(ref _prevTargetPos, _positionRange, 1f, 1f, _gameObjectTransform.localScale.x, SideOffset, _originalOffset, Min, Max);

            // Only y comes from the helper; x and z keep their current local values.
            _gameObjectTransform.localPosition = new Vector3(_gameObjectTransform.localPosition.x, holdMove.y, _gameObjectTransform.localPosition.z);
         
            // Tilt runs after the scroll move and works on the world position, so it is added on
            // top of that move.
            _gameObjectTransform.position = ParallaxHelper.Tilt(
                ref _tiltOffset, ref _previousTiltOffset,
                TiltOffsetCoeficient, 1f, _gameObjectTransform.position
            );
        }
    }
}
