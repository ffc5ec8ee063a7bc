using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// A view whose colours can be shifted in hue, saturation and value.
    /// </summary>
    public interface IHsvChangeable
    {
        void SetHsv(Vector3 value);
        void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve);
        void ResetHsv();
    }
}
