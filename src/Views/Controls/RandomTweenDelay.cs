/*
 * Gives each UITweener on this object a new random delay between 0 and MaxDelay every time the
 * object is enabled, so identical tweens do not start together.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Random Tween Delay")]
    public class RandomTweenDelay : MonoBehaviour
    {
        public float MaxDelay = 1.0f;

        protected void OnEnable()
        {
            var tweeners = GetComponents<UITweener>();

            if (tweeners == null)
            {
                return;
            }

            foreach (var tweener in tweeners)
            {
                tweener.delay = UnityEngine.Random.Range(0.0f, MaxDelay);
            }
        }
    }
}
