/*
 * Plays a show-then-hide height animation on Widget each time the bound boolean becomes true. The
 * widget tweens to TargetHeight, waits DisplayDuration seconds, then tweens back to StartHeight. A
 * false value does nothing, and each true value starts a new coroutine alongside any one still
 * waiting.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core.Helpers;
using UnityEngine;
using System.Collections;

namespace Assets.Views.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Binding/Tween Appearance Binding")]
	[System.Serializable]
    public class TweenAppearanceBinding : NguiBooleanBinding
    {

        public float AnimationDuration;
        public int TargetHeight;
        public int StartHeight;
        public UIWidget Widget;
        /// <summary>
        /// Whole seconds, passed on as a float; for example 3 waits three seconds before the shrink
        /// tween starts.
        /// </summary>
        public int DisplayDuration;

        protected override void OnAwake()
        {
            base.OnAwake();
            // Widget must be assigned in the inspector, because Awake fails otherwise.
            if (Widget == null) throw new System.Exception("UIWidget wasn't found (TweenAppearanceBinding)");
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (newValue == false)
                return;

            SetStartValues();
            
        }

        private void SetStartValues()
        {
            if (Widget == null) return;

            StartAppearAnimation();
        }

        private void StartAppearAnimation()
        {
            TweenHeight.Begin(Widget, AnimationDuration, TargetHeight);
            StartCoroutine(StartDiappearAnimation(DisplayDuration));
        }

        private IEnumerator StartDiappearAnimation(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            TweenHeight.Begin(Widget, AnimationDuration, StartHeight);
        }
    }
}
