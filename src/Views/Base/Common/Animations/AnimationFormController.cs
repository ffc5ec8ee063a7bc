using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// Sits on the forms layer camera and tells listeners when a move of that camera has come to
    /// rest, so that what follows the camera can take its new position.
    /// </summary>
    public class AnimationFormController : MonoBehaviour
    {
        private Vector3 _lastPosition;
        private bool _moving;

        public event Action MovingCompleted;

        protected void Awake()
        {
            _lastPosition = transform.position;
        }

        protected void LateUpdate()
        {
            var position = transform.position;
            if (position != _lastPosition)
            {
                _lastPosition = position;
                _moving = true;
                return;
            }

            if (!_moving)
                return;

            _moving = false;
            if (MovingCompleted != null)
                MovingCompleted();
        }
    }
}
