/*
 * Stacks children in one row or column. RepositionChildren sums child lengths and gaps along the
 * stacking axis and takes the largest child thickness across it. It resizes any axis not anchored
 * at both ends to that size. It then places children one after another from a start offset chosen
 * by the layout's pivot.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls.Layouts
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(UIWidget))]
	[AddComponentMenu("Braredex/UI/Layouts/Line Layout")]
	public class LineLayout : BaseLayout2
	{
		#region Enums 
		public enum ControlsLayoutType
		{
			Vertical,
			Horizontal
		}

		#endregion

		#region Fields in inspector

		public ControlsLayoutType LayoutType;

		#endregion

		#region Private members
		/// <summary>
		/// Vertical layouts with no LayoutSort order children by descending depth.
		/// </summary>
		protected override int SortWidgets(UIWidget w1, UIWidget w2)
		{
			if (LayoutType == ControlsLayoutType.Vertical && LayoutSort == null)
			{
				return SortWidgetsByDepthReverse(w1, w2);
			}
			return base.SortWidgets(w1, w2);
		}

		protected override void RepositionChildren()
		{
			float maxSideLength = 0f;
			float sizableSideLength = 0f;

			var verticalLayout = LayoutType == ControlsLayoutType.Vertical;

			var iterator = 0;
			foreach (var child in GetChildren())
			{
				if (child == null || !child.gameObject.activeSelf)
					continue;

				maxSideLength = Math.Max(maxSideLength, verticalLayout ? child.localSize.x : child.localSize.y);
				sizableSideLength += verticalLayout ? child.localSize.y : child.localSize.x;

				// A LayoutGap on a child replaces Gap before that child and applies even to the
				// first one; widths 50 and 30 with Gap.x 10 give a length of 90.
				var gap = child.GetComponent<LayoutGap>();
				if (gap != null)
					sizableSideLength += verticalLayout ? gap.Gap.y : gap.Gap.x;
				else if (iterator != 0)
					sizableSideLength += verticalLayout ? Gap.y : Gap.x;

				iterator++;
			}

			Vector2 wrapSize = verticalLayout ? new Vector2(maxSideLength, sizableSideLength) : new Vector2(sizableSideLength, maxSideLength);

			//Update dimensions
			if (LayoutWidget.leftAnchor.target == null || LayoutWidget.rightAnchor.target == null)
				LayoutWidget.SetDimensions((int)wrapSize.x, LayoutWidget.height);

			if (LayoutWidget.topAnchor.target == null || LayoutWidget.bottomAnchor.target == null)
				LayoutWidget.SetDimensions(LayoutWidget.width, (int)wrapSize.y);

			//Reposition children
			if (verticalLayout)
				DoVerticalRepositon(sizableSideLength);
			else
				DoHorizontalRepositon(sizableSideLength);
		}

		private void DoHorizontalRepositon(float sizableSideLength)
		{
			float xDynamicOffset = 0;
			Vector2 pivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

			// The start aligns the row on the pivot: 0 for left, minus half the length for center,
			// minus the full length for right; a centered row 90 long runs from -45 to 45.
			switch (LayoutWidget.pivot)
			{
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.Left:
				case UIWidget.Pivot.BottomLeft:
					xDynamicOffset = 0;
					break;
				case UIWidget.Pivot.Top:
				case UIWidget.Pivot.Center:
				case UIWidget.Pivot.Bottom:
					xDynamicOffset = -sizableSideLength * 0.5f;
					break;
				case UIWidget.Pivot.TopRight:
				case UIWidget.Pivot.Right:
				case UIWidget.Pivot.BottomRight:
					xDynamicOffset = -sizableSideLength;
					break;
			}

			var iterator = 0;
			foreach (var child in GetChildren())
			{
				if (child == null || !child.gameObject.activeSelf)
					continue;

				var gap = child.GetComponent<LayoutGap>();
				if (gap != null)
					xDynamicOffset += gap.Gap.x;
				else if (iterator != 0)
					xDynamicOffset += Gap.x;

				iterator++;

				Vector2 childOffset = NGUIMath.GetPivotOffset(child.pivot);

				// Aligns the child vertically to the layout's pivot, whatever the child's own
				// pivot.
				float yDynamicOffset = child.localSize.y * childOffset.y - child.localSize.y * pivotOffset.y;

				// Adding the child's pivot offset puts its left edge at xDynamicOffset.
				SetPosition(child, child.localSize.x * childOffset.x + xDynamicOffset, yDynamicOffset);

				xDynamicOffset += child.localSize.x;
			}

			CallOnRepostion();
		}

		private void DoVerticalRepositon(float sizableSideLength)
		{
			float yDynamicOffset = 0f;
			Vector2 pivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

			// The column grows upward from this start, so with top pivots it ends at 0 and with
			// bottom pivots it begins at 0; by default the widget with the highest depth sits
			// lowest.
			switch (LayoutWidget.pivot)
			{
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.Top:
				case UIWidget.Pivot.TopRight:
					yDynamicOffset = -sizableSideLength;
					break;
				case UIWidget.Pivot.Left:
				case UIWidget.Pivot.Center:
				case UIWidget.Pivot.Right:
					yDynamicOffset = -sizableSideLength * 0.5f;
					break;
				case UIWidget.Pivot.BottomLeft:
				case UIWidget.Pivot.Bottom:
				case UIWidget.Pivot.BottomRight:
					yDynamicOffset = 0;
					break;
			}

			var iterator = 0;
			foreach (var child in GetChildren())
			{
				if (child == null || !child.gameObject.activeSelf)
					continue;

				var gap = child.GetComponent<LayoutGap>();
				if (gap != null)
					yDynamicOffset += gap.Gap.y;
				else if (iterator != 0)
					yDynamicOffset += Gap.y;

				iterator++;

				Vector2 childOffset = NGUIMath.GetPivotOffset(child.pivot);
				Vector2 childSize = child.localSize;

				// The child's bottom edge goes at yDynamicOffset, and the child is aligned
				// horizontally to the layout's pivot.
				SetPosition(child, childSize.x * childOffset.x - childSize.x * pivotOffset.x, childSize.y * childOffset.y + yDynamicOffset);

				yDynamicOffset += childSize.y;
			}

			CallOnRepostion();
		}
		#endregion
	}
}
