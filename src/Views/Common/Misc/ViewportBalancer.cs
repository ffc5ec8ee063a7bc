using UnityEngine;

namespace Assets.Views.Common.Misc
{
    /// <summary>
    /// Shifts a camera's viewport sideways: Balance -1 moves it MaxShift of the screen width to
    /// the left, 1 as far to the right, 0 puts it back.
    /// </summary>
    public class ViewportBalancer : MonoBehaviour
    {
        public Camera Camera;
        public float MaxShift = 0.1f;

        private float _balance;

        public float Balance
        {
            get { return _balance; }
            set
            {
                _balance = Mathf.Clamp(value, -1f, 1f);
                if (!Camera)
                    return;
                var rect = Camera.rect;
                rect.x = _balance * MaxShift;
                Camera.rect = rect;
            }
        }
    }
}
