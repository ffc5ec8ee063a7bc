/*
 * Shows a trail object while the pointer is pressed, keeps it under the pointer during drags, and
 * hides it on release.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    /// <summary>
    /// Creates the trail of the finger movement
    /// </summary>
    public class DragTrailController : MonoBehaviour
    {
        public GameObject Trail;
        public float ZPosition;

        private Transform _trailTransform;

        protected void Start()
        {
            // Start reads Trail.transform, so Trail has to be assigned before Start runs.
            _trailTransform = Trail.transform;
        }

        protected void OnPress(bool down)
        {
            if (!Trail)
            {
                return;
            }
            if (down)
            {
                // The trail is positioned before being activated, so it does not appear briefly at
                // its previous spot.
                SetPosition();
            }
            Trail.SetActive(down);
        }

        private void SetPosition()
        {
            _trailTransform.position = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);

            // Only the local z is overridden, keeping the trail at a fixed depth relative to its
            // parent whatever depth the screen conversion produced.
            Vector3 pos = _trailTransform.localPosition;
            pos.z = ZPosition;
            _trailTransform.localPosition = pos;
        }

        protected void OnDrag(Vector2 delta)
        {
            if (!Trail)
            {
                return;
            }
            SetPosition();
        }
    }
}
