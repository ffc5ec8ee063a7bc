/*
 * Holds an HSV shift that others read through CurrentHsv. Both setters stop any running ease
 * first, so only one coroutine writes _hsv at a time.
 */
using System.Collections;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.Tweens
{
    /// <summary>
    /// Holds the hue, saturation and value shift of the renderer on its object; a change can be
    /// set at once or eased over a duration.
    /// </summary>
    public class RendererHsvControl : MonoBehaviour, IHsvChangeable
    {
        private Vector3 _hsv = UIGeometry.HSVzero;
        private IEnumerator _running;

        public Vector3 CurrentHsv
        {
            get { return _hsv; }
        }

        public void SetHsv(Vector3 value)
        {
            StopRunning();
            _hsv = value;
        }

        public void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
            StopRunning();
            // A zero or negative duration, or an inactive object where a coroutine cannot run,
            // jumps straight to the target.
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                _hsv = to;
                return;
            }
            _running = Ease(from, to, duration, curve);
            StartCoroutine(_running);
        }

        public void ResetHsv()
        {
            SetHsv(UIGeometry.HSVzero);
        }

        private void StopRunning()
        {
            if (_running != null)
                StopCoroutine(_running);
            _running = null;
        }

        private IEnumerator Ease(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
            // t grows by frame time. With a duration of 2 and 0.5 s frames, t is 0, 0.25, 0.5 and
            // 0.75, then the loop ends and the target is set exactly.
            for (var time = 0f; time < duration; time += Time.deltaTime)
            {
                var t = time / duration;
                // A null curve eases linearly.
                _hsv = Vector3.Lerp(from, to, curve != null ? curve.Evaluate(t) : t);
                yield return null;
            }
            _hsv = to;
            // Clearing _running marks the ease as finished.
            _running = null;
        }
    }
}
