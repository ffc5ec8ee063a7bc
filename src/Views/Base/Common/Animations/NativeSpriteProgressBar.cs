using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// A progress bar of sprites (not of the interface's widgets): the foreground is stretched along x
    /// to the part done.
    /// </summary>
    public class NativeSpriteProgressBar : MonoBehaviour
    {
        public SpriteRenderer Foreground;

        public void SetProgress(float progress)
        {
            var scale = Foreground.transform.localScale;
            scale.x = Mathf.Clamp01(progress);
            Foreground.transform.localScale = scale;
        }
    }
}
