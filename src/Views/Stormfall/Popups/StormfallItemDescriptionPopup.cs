/*
 * Adapts the item description popup. It turns left or right alignment into top before the base
 * preparation runs, then places the arrow at the target position. It then picks the pivot of the
 * container and label from where the target falls across the popup's width. The popup counts as
 * unavailable when no arrow is assigned.
 */
using Assets.Views.Base.Controls.MainScene;
using Assets.Views.Base.Popups;
using Assets.Views.NGUI.Controls;
using UnityEngine;

namespace Assets.Views.Stormfall.Popups
{
    public class StormfallItemDescriptionPopup : ItemDescriptionPopup
    {
        public UIWidget Arrow;

        protected override void Preparation()
        {
            if (Item.Aligne == DescriptionPopupHelper.Alignes.Left
                || Item.Aligne == DescriptionPopupHelper.Alignes.Right)
            {
                Item.Aligne = DescriptionPopupHelper.Alignes.Top;
            }
            base.Preparation();
            Arrow.transform.localPosition = TargetWorldPosition;
            RepositeDescriptionContent();
        }

        protected override bool IsAvailable {
            get { return base.IsAvailable && Arrow != null; }
        }

        private void RepositeDescriptionContent()
        {
            var pivot = GetRelativePivotToTarget(TargetWorldPosition);
            Container.pivot = pivot;
            Label.pivot = pivot;
            Label.transform.localPosition = new Vector3(0, Label.transform.position.y);
        }

        private UIWidget.Pivot GetRelativePivotToTarget(Vector4 targetPosition)
        {
            var container = GetComponent<UIWidget>();
            var offset = NGUIMath.GetPivotOffset(container.pivot);
            var zonePixelLength = container.width/3; 
            var relativeTargetPos = container.width*offset.x + targetPosition.x;
            // Splits the width into thirds. For example, with width 300 and a centered pivot
            // (offset x 0.5), a target at x -40 gives 150 - 40 = 110, so the zone is 1.1 and the
            // pivot is Bottom.
            var zone = relativeTargetPos/(float) zonePixelLength;
            if (zone <= 1f)
            {
                return UIWidget.Pivot.BottomLeft;
            }
            if (zone > 1 && zone <= 2)
            {
                return UIWidget.Pivot.Bottom;
            }
            return UIWidget.Pivot.BottomRight;
        }
    }
}
