using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Gives Camera its drawing depth when enabled, so that views drawn by several cameras stack
    /// in a fixed order.
    /// </summary>
    public class DepthSetter : MonoBehaviour
    {
        public Camera Camera;
        public float Depth;

        protected void OnEnable()
        {
            if (Camera)
                Camera.depth = Depth;
        }
    }
}
