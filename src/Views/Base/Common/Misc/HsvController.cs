/*
 * Passes HSV colour changes to a RendererHsvControl on each active renderer under this object, so
 * one call recolours the whole model. Each call first adds a control to any renderer still lacking
 * one, so renderers that appear later are included.
 */
using Assets.Views.Base.Common.Animations.Tweens;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Shifts the colours of a whole model: every renderer under this object gets the same HSV.
    /// </summary>
    public class HsvController : MonoBehaviour, IHsvChangeable
    {
        public void SetHsv(Vector3 value)
        {
            foreach (var control in Controls())
                control.SetHsv(value);
        }

        public void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve)
        {
            foreach (var control in Controls())
                control.SetHsv(from, to, duration, curve);
        }

        public void ResetHsv()
        {
            foreach (var control in Controls())
                control.ResetHsv();
        }

        /// <summary>
        /// Both child searches run on every call, so the returned controls match the current
        /// hierarchy.
        /// </summary>
        private RendererHsvControl[] Controls()
        {
            foreach (var renderer in GetComponentsInChildren<Renderer>())
            {
                if (!renderer.GetComponent<RendererHsvControl>())
                    renderer.gameObject.AddComponent<RendererHsvControl>();
            }
            return GetComponentsInChildren<RendererHsvControl>();
        }
    }
}
