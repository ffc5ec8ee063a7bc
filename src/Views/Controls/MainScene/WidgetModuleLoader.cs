/*
 * Module loader that, once the module exists, makes the module's NGUI rect follow the loader's own
 * rect. Copying anchors needs both objects to have a UIRect. Copying depth, pivot and size further
 * needs both to be UIWidgets, and each step runs only when its flag is set.
 */
using UnityEngine;
using Assets.Views.Base.Common.Misc.Managing;

namespace Assets.Views.Controls.MainScene
{
    public class WidgetModuleLoader : ModuleLoader
    {
        public bool CopyAnchors;
        public bool UpdateDepth;
        public int DepthDelta;
        public bool UpdatePivot;
        public bool UpdateSizeAndAspectRatio;

        protected override void OnModuleLoaded()
        {
            UIRect basicWidget = GetComponent<UIRect>();
            UIRect instanceWidget = Instance.GetComponent<UIRect>();

            var widget = basicWidget as UIWidget;
            var widgetInst = instanceWidget as UIWidget;

            if (basicWidget == null || instanceWidget == null)
            {
                return;
            }

            if (CopyAnchors)
            {
                PerformCopyAnchors(basicWidget, instanceWidget);
            }

            //если есть виджет у обоих, то остальное анализируется в этом условии
            if (widget == null || widgetInst == null)
            {
                return;
            }

            if (UpdateDepth)
            {
                // For example, a loader depth of 10 with DepthDelta 2 gives the module depth 12.
                widgetInst.depth = widget.depth + DepthDelta;
            }

            if (UpdatePivot)
            {
                widgetInst.pivot = widget.pivot;
            }

            if (UpdateSizeAndAspectRatio)
            {
                CopySizeAndAspect(widget, widgetInst);
            }
        }

        private static void PerformCopyAnchors(UIRect from, UIRect to)
        {
            CopyAnchor(from.leftAnchor, to.leftAnchor);
            CopyAnchor(from.rightAnchor, to.rightAnchor);
            CopyAnchor(from.topAnchor, to.topAnchor);
            CopyAnchor(from.bottomAnchor, to.bottomAnchor);
            to.updateAnchors = from.updateAnchors;
            // Anchors are set first, then reset and updated once, so the module is laid out
            // against the copied targets.
            to.ResetAndUpdateAnchors();
        }

        private static void CopyAnchor(UIRect.AnchorPoint from, UIRect.AnchorPoint to)
        {
            // Copies the target transform and the relative and absolute offsets of one anchor
            // side.
            to.Set(from.target, from.relative, from.absolute);
        }

        private static void CopySizeAndAspect(UIWidget from, UIWidget to)
        {
            to.aspectRatio = from.aspectRatio;
            to.keepAspectRatio = from.keepAspectRatio;
            to.SetDimensions(from.width, from.height);
            // After resizing, moves the module to its parent's origin. With AsChild, that parent
            // is the loader itself.
            to.transform.localPosition = Vector3.zero;
        }
    }
}
