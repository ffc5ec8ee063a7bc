/*
 * Spreads children at equal spacing along the layout's width or height without resizing it. The
 * spacing is the length divided by the child count plus one, or by the count minus one with
 * IncludeBorders. Child n then sits n+1 steps or n steps from the start.
 */
using Assets.Model;
using UnityEngine;

namespace Assets.Views.Controls.Layouts
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(UIWidget))]
	[AddComponentMenu("Braredex/UI/Layouts/Justified Line Layout")]
	public class JustifiedLineLayout : BaseLayout2
	{
		#region Enums 

		public enum ControlsLayoutType
		{
			Vertical,
			Horizontal
		}

		#endregion

		#region Fields in inspector

		public bool IncludeBorders = false;
		public bool IncludeItemWidth;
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
			var verticalLayout = LayoutType == ControlsLayoutType.Vertical;

			// Pivot is forced to Left, so positions are measured from the layout's left-middle
			// point.
			LayoutWidget.pivot = UIWidget.Pivot.Left;
			LayoutWidget.UpdateAnchors();

			int count = AotFixes.AotCount(GetChildren());

			if (count == 0)
				return;

			float sizableSideLength = verticalLayout ? LayoutWidget.localSize.y : LayoutWidget.localSize.x;

			// Example: length 300 and 3 children give 4 gaps of 75 and positions 75, 150, 225;
			// with IncludeBorders, 2 gaps of 150 and positions 0, 150, 300.
			var gapCorrection = IncludeBorders ? -1 : 1;

			// With IncludeBorders and a single child there are no gaps.
			var gapCount = count + gapCorrection;
			var fixedGap = gapCount > 0 ? sizableSideLength / gapCount : 0f;

			if (verticalLayout)
				DoVerticalRepositon(fixedGap);
			else
				DoHorizontalRepositon(fixedGap);
		}

		private void DoHorizontalRepositon(float fixedGap)
		{

			Vector2 pivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

			int index = 0;
			bool first = true;

			foreach (var child in GetChildren())
			{
				if (first)
				{
					// The gap is widened once, from the first child.
					CorrectGap(ref fixedGap, child);
					first = false;
				}

				Vector2 childOffset = NGUIMath.GetPivotOffset(child.pivot);

				float xDynamicOffset = GetChildPosition(index, fixedGap);

				float yDynamicOffset = child.localSize.y * childOffset.y - child.localSize.y * pivotOffset.y;

				// IncludeItemWidth shifts each child left by half its width.
				float itemWidthCorrection = IncludeItemWidth ? -1 * child.width / 2f : 0f;

				SetPosition(child, xDynamicOffset + itemWidthCorrection, yDynamicOffset);
				index++;
			}

			CallOnRepostion();
		}

		private void DoVerticalRepositon(float fixedGap)
		{
			Vector2 pivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

			int index = 0;
			bool first = true;

			foreach (var child in GetChildren())
			{
				if (first)
				{
					CorrectGap(ref fixedGap, child);
					first = false;
				}

				Vector2 childOffset = NGUIMath.GetPivotOffset(child.pivot);

				float xDynamicOffset = child.localSize.x * childOffset.x - child.localSize.x * pivotOffset.x;
				float yDynamicOffset = GetChildPosition(index, fixedGap);

				SetPosition(child, xDynamicOffset, yDynamicOffset);
				index++;
			}

			CallOnRepostion();
		}

		private float GetChildPosition(int index, float fixedGap)
		{
			int shift = IncludeBorders ? index : index + 1;

			return shift * fixedGap;
		}

		private void CorrectGap(ref float gap, UIWidget firstWidget)
		{
			if (IncludeItemWidth)
			{
				// Adds a quarter of the first child's width in both orientations; a child 40 wide
				// adds 10.
				gap += firstWidget.localSize.x / 4;
			}
		}

		#endregion
	}
}
