// Stand-in for NGUI's NGUIMath: pivot offsets, widget bounds and constraint offsets.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>Where the pivot sits in the rectangle: 0 = left/bottom, 1 = right/top.</summary>
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		var v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}

	/// <summary>
	/// How far content spanning min..max must move so that it covers the view viewMin..viewMax when
	/// it is larger, or stays inside it when it is smaller.
	/// </summary>
	public static float ConstrainAxis(float min, float max, float viewMin, float viewMax)
	{
		bool larger = max - min > viewMax - viewMin;
		if (larger ? viewMin < min : min < viewMin) return viewMin - min;
		if (larger ? viewMax > max : max > viewMax) return viewMax - max;
		return 0f;
	}

	/// <summary>Bounds of the enabled widgets under root, in the space of relativeTo (world when null).</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform root)
	{
		bool any = false;
		var b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (var w in root.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			foreach (var c in w.worldCorners)
			{
				var p = relativeTo != null ? relativeTo.InverseTransformPoint(c) : c;
				if (any) b.Encapsulate(p);
				else b = new Bounds(p, Vector3.zero);
				any = true;
			}
		}
		return b;
	}
}
