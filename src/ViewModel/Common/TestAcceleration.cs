/*
 * Shows the device's accelerometer reading on the UILabel on the same GameObject, refreshing x, y
 * and z every frame.
 */
using UnityEngine;

namespace Assets.ViewModel.Common {
    public class TestAcceleration : MonoBehaviour {
        private UILabel _label;

        private void Start() {
            _label = GetComponent<UILabel>();
        }
        private void Update() {
            Vector3 acc = Input.acceleration;
            // A width of 1 in {0,1} adds no padding to these values.
            _label.text = string.Format("x: {0,1}\ny: {1,1}\nz: {2,1}", acc.x, acc.y, acc.z);
        }
    }
}
