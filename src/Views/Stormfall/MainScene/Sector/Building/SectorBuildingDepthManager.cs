/*
 * Computes NGUI widget depths for sector buildings, so that slots with a smaller Y draw above
 * those with a larger one, and numbers child widgets upward from a base depth.
 */
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using UnityEngine;

namespace Assets.Views.Stormfall.MainScene.Sector.Building
{
    public static class SectorBuildingDepthManager
    {
        public static int GetDepth(SectorSlotPos pos, Vector2 sectorSize)
        {
            float h = sectorSize.y;
            // With a sector height of 100 and pos.Y of 30, the depth is 70; the cast truncates
            // toward zero.
            return (int)(h - pos.Y);
        }

        public static void SetChildrenDepth(Transform target, int depth, int delta = 1)
        {
            if (target.childCount <= 0)
            {
                return;
            }
            // The true argument includes inactive children. Widgets get depth + delta + i in the
            // order returned, so depth 70 with delta 1 gives 71, 72, 73.
            UIWidget[] widgets = target.GetComponentsInChildren<UIWidget>(true);
            int i = 0;
            foreach (var w in widgets)
            {
                w.depth = depth + delta + i;
                i++;
            }
        }

        public static void SetDepthToWidget(UIWidget w, int value)
        {
            if (w != null)
            {
                w.depth = value;
            }
        }
    }
}
