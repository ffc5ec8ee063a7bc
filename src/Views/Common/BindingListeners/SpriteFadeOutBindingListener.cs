/*
 * On each change, hides the target sprite at alpha 0 and plays Tween forward. The base listener's
 * layout, localizer and widget processing are turned off.
 */
using Assets.Views.Common.BindingListeners;
using UnityEngine;

namespace Assets.Views.Common.BindingListeners
{
    public class SpriteFadeOutBindingListener : BaseBindingListener<UISprite>
    {
        public TweenAlpha Tween;
        protected override bool EnableLayoutProcessing { get { return false; } }
        protected override bool EnableLocalizerProcessing { get { return false; } }
        protected override bool EnableWidgetProcessing { get { return false; } }
        
        protected override void OnChange()
        {
            TargetObject.alpha = 0;
            Tween.PlayForward();
        }
    }
}
