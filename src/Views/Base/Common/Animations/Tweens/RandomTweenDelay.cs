/*
 * Each time the object is enabled, gives every UITweener on the same object its own random start
 * delay between 0 and MaxDelay.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.Tweens
{
    [AddComponentMenu("Braredex/Binding/Random Tween Delay")]
    [System.Serializable]
    public class RandomTweenDelay : MonoBehaviour
    {
        public float MaxDelay = 1f;

        protected void OnEnable()
        {
            var tweeners = GetComponents<UITweener>();

            if (tweeners != null)
            {
                foreach (UITweener tweener in tweeners)
                {
                    tweener.delay = Random.Range(0f, MaxDelay);
                }
            }
        }
    }
}
