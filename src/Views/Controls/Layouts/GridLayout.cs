/*
 * Places children in a grid, filling rows left to right or columns top to bottom. A first pass
 * lays children out from a top-left origin, then the layout is resized on any axis not anchored at
 * both ends. A second pass over GetChildren shifts every child by the layout's pivot. A row or
 * column breaks after MaxPerLine children, or, when MaxPerLine is 0, when it reaches the layout's
 * width or height.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Controls.Layouts
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(UIWidget))]
	[AddComponentMenu("Braredex/UI/Layouts/Grid Layout")]
	public class GridLayout : BaseLayout2
	{
		#region Variables 

		/// <summary>
		/// Maps the index of a row's last child to that row's width for center alignment; cleared
		/// after each horizontal pass.
		/// </summary>
		private readonly Dictionary<int, float> _repositionDict = new Dictionary<int, float>();

		#endregion

		#region Enums

		public enum GridFillType
		{
			Vertical,
			Horizontal,
		}

		#endregion

		#region Fields in inspector

		public GridFillType FillType;
		public int MaxPerLine;
		public bool UseCenterAlign; //centering the line

		#endregion

		#region Private members

		protected override void RepositionChildren()
		{
			bool vertical = FillType == GridFillType.Vertical;

			if (vertical)
				DoVerticalRepositon();
			else
				DoHorizontalRepositon();
		}

		#endregion

		#region Other methods
		private void DoHorizontalRepositon()
		{
			int childCount = 0;

			float maxLineY = 0;
			float maxLineX = 0;
			float sumX = 0;
			float sumY = 0;
			float lastRowX = 0;

			foreach (var child in GetChildren())
			{
				if (child == null || !child.gameObject.activeSelf)
					continue;

				float maxX = maxLineX + child.localSize.x;

				// Example: layout width 100, row already 70 wide with its gap, and a child 40 wide
				// give 110, so the child opens a new row.
				bool addLine = MaxPerLine == 0 && LayoutWidget.localSize.x > 0f && maxX >= LayoutWidget.localSize.x;

				if (addLine)
				{
					sumX = Mathf.Max(sumX, maxLineX);
					sumY += maxLineY + Gap.y;
					maxLineY = 0;
					// Width of the row just closed, without its trailing gap.
					lastRowX = maxLineX - Gap.x;
					maxLineX = 0;
				}

				maxLineY = Mathf.Max(child.localSize.y, maxLineY);

				Vector2 pivotOffset = NGUIMath.GetPivotOffset(child.pivot);

				// Left edge goes at maxLineX and top at -sumY; a centered child of 40 by 20 at the
				// origin lands at (20, -10).
				this.SetPosition(child,
					child.localSize.x * pivotOffset.x + maxLineX,
					child.localSize.y * pivotOffset.y - sumY - child.localSize.y);

				maxLineX += child.localSize.x;

				// The last child closes the final row, and breaking here keeps the trailing gap
				// out of the totals.
				if (EnumerationIndex == ChildrenCount - 1)
				{
					sumY += maxLineY;
					sumX = Mathf.Max(sumX, maxLineX);

					if (addLine)
					{
						_repositionDict[EnumerationIndex - 1] = lastRowX;
					}
					_repositionDict[EnumerationIndex] = maxLineX;

					break;
				}

				if ((MaxPerLine > 0 && ++childCount >= MaxPerLine) || // Low MaxPerLine containers
					addLine) // NOT Low MaxPerLine containers
				{
					childCount = 0;
					sumX = Mathf.Max(sumX, maxLineX);

					if (!addLine)
					{
						sumY += maxLineY + Gap.y;
						_repositionDict[EnumerationIndex] = maxLineX;
						maxLineY = 0;
						maxLineX = 0;
					}
					else
					{
						_repositionDict[EnumerationIndex - 1] = lastRowX;
					}

				}

				// No gap is added before the first child of a row.
				if (Mathf.RoundToInt(maxLineX) != 0)
					maxLineX += Gap.x;
			}

			if (LayoutWidget.leftAnchor.target == null || LayoutWidget.rightAnchor.target == null)
				LayoutWidget.SetDimensions((int)sumX, LayoutWidget.height);

			if (LayoutWidget.topAnchor.target == null || LayoutWidget.bottomAnchor.target == null)
				LayoutWidget.SetDimensions(LayoutWidget.width, (int)sumY);

			Vector2 pL = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

			foreach (var child in GetChildren())
			{
				// With UseCenterAlign each child shifts by its own row's width instead of the
				// widest row, e.g. a centered layout and an 80 wide row give -40.
				float x = UseCenterAlign ? this.GetRowWidth(EnumerationIndex) : sumX;

				var offsetScale = new Vector2(-x * pL.x, -sumY * pL.y);
				var ppp = child.transform.localPosition;
				this.SetPosition(child, offsetScale.x + ppp.x, offsetScale.y + ppp.y + sumY);
			}

			_repositionDict.Clear();
			this.CallOnRepostion();
		}

		private float GetRowWidth(int id)
		{
			if (_repositionDict == null || _repositionDict.Count == 0)
				return 0;

			// Returns the value of the first entry, in enumeration order, whose key is at least
			// id, or 0 if none matches.
			foreach (var pair in _repositionDict)
			{
				if (id <= pair.Key)
				{
					return pair.Value;
				}
			}
			return 0;
		}

		private void DoVerticalRepositon()
		{
			int childCount = 0;

			float maxLineX = 0f;
			float maxLineY = 0f;

			float sumX = 0f;
			float sumY = 0f;

			foreach (var child in GetChildren())
			{
				maxLineX = Mathf.Max(child.localSize.x, maxLineX);

				Vector2 pivotOffset = NGUIMath.GetPivotOffset(child.pivot);

				SetPosition(child,
					child.localSize.x * pivotOffset.x + sumX,
					child.localSize.y * pivotOffset.y - sumY - child.localSize.y);

				sumY += child.localSize.y;

				if (EnumerationIndex == ChildrenCount - 1)
				{
					sumX += maxLineX;
					maxLineY = Mathf.Max(maxLineY, sumY);
					break;
				}

				// A column breaks after MaxPerLine children, or, when MaxPerLine is 0, once its
				// height reaches the layout's height.
				if ((MaxPerLine > 0 && ++childCount >= MaxPerLine) ||
					(MaxPerLine == 0 && sumY >= LayoutWidget.localSize.y))
				{
					childCount = 0;
					maxLineY = Mathf.Max(maxLineY, sumY);
					// The next column starts after this column's widest child plus Gap.x.
					sumX += maxLineX + Gap.x;

					sumY = 0;
					maxLineX = 0;
				}
				else
				{
					// Vertical gap only between children of the same column.
					sumY += Gap.y;
				}
			}

			if (LayoutWidget.leftAnchor.target == null || LayoutWidget.rightAnchor.target == null)
				LayoutWidget.SetDimensions((int)sumX, LayoutWidget.height);

			if (LayoutWidget.topAnchor.target == null || LayoutWidget.bottomAnchor.target == null)
				LayoutWidget.SetDimensions(LayoutWidget.width, (int)maxLineY);

			var pA = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
			var offset = new Vector2(-sumX * pA.x, -maxLineY * pA.y);

			foreach (var child in GetChildren())
			{
				var pp = child.transform.localPosition;
				SetPosition(child, offset.x + pp.x, offset.y + pp.y + maxLineY);
			}

			CallOnRepostion();
		}

		#endregion
	}
}
