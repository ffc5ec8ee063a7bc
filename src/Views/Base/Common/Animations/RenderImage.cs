using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// Stand-in for the camera image filter: it keeps the brightness, saturation and contrast that
    /// the effects tween set (1 leaves the image as it is); nothing is drawn.
    /// </summary>
    public class RenderImage : MonoBehaviour
    {
        public float brightnessAmount = 1f;
        public float saturationAmount = 1f;
        public float contrastAmount = 1f;
    }
}
