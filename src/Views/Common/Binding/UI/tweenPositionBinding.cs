/*
 * On each true value of the bound boolean, sets Widget's alpha and this object's local position to
 * their start values. It then replays the TweenPosition on this object, if there is one, from its
 * beginning, and fades the object toward TargetAlpha over Duration. False values are ignored.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core.Helpers;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Binding/Tween Position Binding")]
	[System.Serializable]
    public class TweenPositionBinding : NguiBooleanBinding
    {

        public float               Duration;

        public float               StartAlpha;
        public float               TargetAlpha;

        public Vector3             StartPosition;
        public Vector3             TargetPosition;

        public UIWidget            Widget;
        /// <summary>
        /// When set, its local y replaces StartPosition.y as the start height.
        /// </summary>
        public UIWidget            LookAtObject;

        private TweenPosition      _tweenPosition;

        protected override void OnAwake()
        {
            base.OnAwake();
            if (Widget == null) throw new System.Exception("UIWidget wasn't found (TweenPositionBinding)");

            _tweenPosition = gameObject.GetComponent<TweenPosition>();
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (newValue == false)
                return;

            SetStartValues();
            if(_tweenPosition != null)
            {
                _tweenPosition.ResetToBeginning();
                _tweenPosition.PlayForward();
            }
            TweenAlpha.Begin(gameObject, Duration, TargetAlpha);
        }

        private void SetStartValues()
        {
            if (Widget == null) return;
            Widget.alpha = StartAlpha;
            // The position is built as a Vector2, so z becomes 0. For example, StartPosition (10,
            // 20, 5) with LookAtObject at local y 40 gives (10, 40, 0).
            var pos = new Vector2(StartPosition.x, LookAtObject == null ? StartPosition.y : LookAtObject.transform.localPosition.y);
            transform.localPosition = pos;
        
        }
    }
}
