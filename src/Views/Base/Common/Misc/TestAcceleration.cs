/*
 * Shows the device accelerometer reading, one axis per line, on this GameObject's UILabel, which
 * Start caches before Update rewrites it each frame.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    public class TestAcceleration : MonoBehaviour
    {
        private UILabel _label;

        #region MonoBehaviour implementation

        private void Start()
        {
            _label = GetComponent<UILabel>();
        }

        private void Update()
        {
            var acc = Input.acceleration;

            // A field width of 1 never pads a number, so each axis prints in default float format.
            _label.text = string.Format("x: {0,1}\ny: {1,1}\nz: {2,1}", acc.x, acc.y, acc.z);
        }

        #endregion
    }
}
