/*
 * After each instantiation, copies layout from the loader's NGUI rect to the module's. Anchors are
 * copied when CopyAnchors is set. When both rects are UIWidgets, depth, pivot, and size with
 * aspect settings can also be copied. A missing rect skips every step; a missing widget skips only
 * the widget steps.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Misc.Managing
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
			var loaderRect = GetComponent<UIRect>();
			var moduleRect = Instance.GetComponent<UIRect>();
			var loaderWidget = loaderRect as UIWidget;
			var moduleWidget = moduleRect as UIWidget;

			if (!loaderRect || !moduleRect)
			{
				return;
			}
			if (CopyAnchors)
			{
				PerformCopyAnchors(loaderRect, moduleRect);
			}
			if (!loaderWidget || !moduleWidget)
			{
				return;
			}
			if (UpdateDepth)
			{
				// Example: loader depth 10 and DepthDelta 2 give module depth 12.
				moduleWidget.depth = loaderWidget.depth + DepthDelta;
			}
			if (UpdatePivot)
			{
				moduleWidget.pivot = loaderWidget.pivot;
			}
			if (UpdateSizeAndAspectRatio)
			{
				CopySizeAndAspect(loaderWidget, moduleWidget);
			}
		}

		private static void PerformCopyAnchors(UIRect from, UIRect to)
		{
			CopyAnchor(from.leftAnchor, to.leftAnchor);
			CopyAnchor(from.rightAnchor, to.rightAnchor);
			CopyAnchor(from.topAnchor, to.topAnchor);
			CopyAnchor(from.bottomAnchor, to.bottomAnchor);
			to.updateAnchors = from.updateAnchors;
			// Reapplies the anchors at once, after all four sides and the update mode are copied.
			to.ResetAndUpdateAnchors();
		}

		private static void CopyAnchor(UIRect.AnchorPoint from, UIRect.AnchorPoint to)
		{
			to.Set(from.target, from.relative, from.absolute);
		}

		private static void CopySizeAndAspect(UIWidget from, UIWidget to)
		{
			to.aspectRatio = from.aspectRatio;
			to.keepAspectRatio = from.keepAspectRatio;
			// Size is set after the aspect settings, then the module moves to its parent's local
			// origin.
			to.SetDimensions(from.width, from.height);
			to.transform.localPosition = Vector3.zero;
		}
	}
}
