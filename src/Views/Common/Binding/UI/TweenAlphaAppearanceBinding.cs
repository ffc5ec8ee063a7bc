/*
 * Fades this object to AlphaValue whenever a bound bool becomes true. Bind takes the bool at Path
 * and, if one is given, a second bool at PlayAnimation. OnChange starts a coroutine that waits one
 * frame and then begins a TweenAlpha, whose duration is set by the second bool.
 */
using System;
using System.Collections;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.Core.Helpers;
using UnityEngine;
using Assets.Dependencies.Logging;

namespace Assets.Views.Common.Binding.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Tween Alpha Appearance Binding")]
    public class TweenAlphaAppearanceBinding : NguiBinding
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public BindingPath PlayAnimation;
        
        public float AnimationDuration;
        public float AlphaValue;
        
        private Assets.ViewModel.Common.Contextes.Core.Property<bool> _property;
        private Assets.ViewModel.Common.Contextes.Core.Property<bool> _playAnimation;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref PlayAnimation);
        }

        protected override void Bind()
        {
            var property = FindProperty(Path);

            if (property == null) return;

            if (!property.TryGetProperty(out _property))
            {
                return;
            }

            property.OnChange += OnChange;
            
            // PlayAnimation is optional. Without it _playAnimation stays null, and StartAnimation
            // then tweens over the full duration.
            if (PlayAnimation == null || PlayAnimation.Empty) return;

            var propAnimation = FindProperty(PlayAnimation);
            if (propAnimation == null)  return;
            
            propAnimation.TryGetProperty(out _playAnimation);   
        }

        protected override void OnChange()
        {
            // A false value does nothing, so the alpha is not reset when the flag turns off.
            if (!_property.Value) return;
            
            StartAppearAnimation();
        }

        private void StartAppearAnimation()
        {
            // The coroutine is started by method name, so renaming StartAnimation breaks this call
            // at run time, not at compile time. Each true change starts another coroutine.
            StartCoroutine("StartAnimation");
        }

        private IEnumerator StartAnimation()
        {
            yield return null;
            // The duration is AnimationDuration when PlayAnimation is unset or true, and 0 when it
            // is false, which sets AlphaValue without a visible fade.
            TweenAlpha.Begin(gameObject, _playAnimation == null || _playAnimation.Value ? AnimationDuration : 0, AlphaValue);
        }
    }
}
