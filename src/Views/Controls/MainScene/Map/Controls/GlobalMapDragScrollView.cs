/*
 * Limits global-map dragging so the scroll position stays within MaxMapPosition grid cells on each
 * axis. A cell is 300 units in map mode and 10 otherwise. A drag whose resulting position passes
 * the limit on either axis is dropped unless it moves back toward zero.
 */
using Assets.ViewModel;
using Assets.ViewModel.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Map.Controls
{
    public class GlobalMapDragScrollView : UIDragScrollView
    {
        public int MaxMapPosition = 100000;

        public override void OnDrag(Vector2 delta)
        {
            var gridSize = AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode ==
                           GlobalMapContext.GlobalMapStates.MapMode
                ? 300
                : 10;

            // With the defaults in the 10-unit mode the limit is 1,000,000. At x 1,000,020, a
            // delta of -10 lands beyond the limit but moves back, so it is allowed; a delta of +10
            // is dropped.
            int maxAmount = MaxMapPosition*gridSize;
            var scrollViewPos = scrollView.transform.localPosition + (Vector3)delta;
            
            if (Mathf.Abs(scrollViewPos.x) > maxAmount && !MovingBackward(scrollViewPos.x, delta.x))
            {
                return;
            }

            if (Mathf.Abs(scrollViewPos.y) > maxAmount && !MovingBackward(scrollViewPos.y, delta.y))
            {
                return;
            }

            base.OnDrag(delta);
        }

        /// <summary>
        /// True when the position and delta have opposite signs; Mathf.Sign treats 0 as positive,
        /// so a zero delta never counts as moving back.
        /// </summary>
        private bool MovingBackward(float original, float delta)
        {
            return Mathf.Sign(original)*Mathf.Sign(delta) < 0f;
        }
    }
}
