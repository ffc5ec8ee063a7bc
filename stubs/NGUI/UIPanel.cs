// Stand-in for NGUI's UIPanel: collects its widgets, keeps alpha, depth and the clip region, and has them fill their geometry; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public static readonly List<UIPanel> list = new List<UIPanel>();

	/// <summary>Raised when a widget registers with this panel.</summary>
	public event Action<UIWidget> OnWidgetAdded;

	/// <summary>Raised when a widget leaves this panel.</summary>
	public event Action<UIWidget> OnWidgetRemoved;

	/// <summary>When set, GlobalDepth orders the panel instead of its own depth.</summary>
	public bool HasGlobalDedth;
	public int GlobalDepth;

	public int startingRenderQueue = 3000;
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;

	/// <summary>Clip centre (x, y) and size (z, w) in the panel's own space.</summary>
	public Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 200f);

	public readonly List<UIWidget> widgets = new List<UIWidget>();
	public readonly List<UIDrawCall> drawCalls = new List<UIDrawCall>();

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;
	[SerializeField] Vector2 mClipOffset;

	public override float alpha
	{
		get { return mAlpha; }
		set
		{
			var val = Mathf.Clamp01(value);
			if (mAlpha == val) return;
			mAlpha = val;
			Invalidate(true);
		}
	}

	public override float finalAlpha
	{
		get
		{
			var p = NGUITools.FindInParents<UIPanel>(cachedTransform.parent);
			return p != null ? mAlpha * p.finalAlpha : mAlpha;
		}
	}

	public int depth
	{
		get { return HasGlobalDedth ? GlobalDepth : mDepth; }
		set { mDepth = value; }
	}

	/// <summary>How far the content has been scrolled; the clip region moves by it.</summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	public bool hasClipping { get { return clipping != UIDrawCall.Clipping.None; } }

	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }

	/// <summary>Size of the visible area: the clip region, or the screen in UI units.</summary>
	public Vector2 GetViewSize()
	{
		if (hasClipping) return new Vector2(baseClipRegion.z, baseClipRegion.w);
		var screen = NGUITools.screenSize;
		var r = root;
		return r != null ? screen * r.GetPixelSizeAdjustment(Mathf.RoundToInt(screen.y)) : screen;
	}

	/// <summary>Visible area in the panel's own space: (min x, min y, max x, max y).</summary>
	Vector4 ViewRegion()
	{
		var size = GetViewSize();
		var cx = hasClipping ? baseClipRegion.x + mClipOffset.x : 0f;
		var cy = hasClipping ? baseClipRegion.y + mClipOffset.y : 0f;
		return new Vector4(cx - size.x * 0.5f, cy - size.y * 0.5f, cx + size.x * 0.5f, cy + size.y * 0.5f);
	}

	public override Vector3[] worldCorners
	{
		get
		{
			var v = ViewRegion();
			var t = cachedTransform;
			return new[]
			{
				t.TransformPoint(new Vector3(v.x, v.y)), t.TransformPoint(new Vector3(v.x, v.w)),
				t.TransformPoint(new Vector3(v.z, v.w)), t.TransformPoint(new Vector3(v.z, v.y)),
			};
		}
	}

	/// <summary>Offset that brings the content between min and max (panel space) inside the view.</summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		var v = ViewRegion();
		return new Vector3(NGUIMath.ConstrainAxis(min.x, max.x, v.x, v.z), NGUIMath.ConstrainAxis(min.y, max.y, v.y, v.w), 0f);
	}

	/// <summary>Whether any part of the widget is inside the clip region.</summary>
	public bool IsVisible(UIWidget w)
	{
		if (w == null || !hasClipping) return w != null;
		var v = ViewRegion();
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		foreach (var c in w.worldCorners)
		{
			var p = cachedTransform.InverseTransformPoint(c);
			minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
			minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
		}
		return maxX >= v.x && minX <= v.z && maxY >= v.y && minY <= v.w;
	}

	/// <summary>The panel that the object belongs to; one is added to the top object when there is none.</summary>
	public static UIPanel Find(Transform trans, bool createIfMissing, int layer)
	{
		var panel = NGUITools.FindInParents<UIPanel>(trans);
		if (panel != null || !createIfMissing || trans == null) return panel;
		var top = trans;
		while (top.parent != null) top = top.parent;
		return top.gameObject.AddComponent<UIPanel>();
	}

	public void AddWidget(UIWidget w)
	{
		if (widgets.Contains(w)) return;
		widgets.Add(w);
		if (OnWidgetAdded != null) OnWidgetAdded(w);
	}

	public void RemoveWidget(UIWidget w)
	{
		if (!widgets.Remove(w)) return;
		if (OnWidgetRemoved != null) OnWidgetRemoved(w);
	}

	public override void Invalidate(bool includeChildren)
	{
		foreach (var w in widgets) w.MarkAsChanged();
	}

	/// <summary>Fills every widget's geometry again now.</summary>
	public void Refresh()
	{
		Invalidate(true);
		LateUpdate();
	}

	protected override void OnAnchor()
	{
		var v = ViewRegion();
		var parentTrans = cachedTransform.parent;
		float lt = v.x, rt = v.z, bt = v.y, tt = v.w;
		if (leftAnchor.target) lt = GetAnchorEdge(leftAnchor, parentTrans, true) - cachedTransform.localPosition.x;
		if (rightAnchor.target) rt = GetAnchorEdge(rightAnchor, parentTrans, true) - cachedTransform.localPosition.x;
		if (bottomAnchor.target) bt = GetAnchorEdge(bottomAnchor, parentTrans, false) - cachedTransform.localPosition.y;
		if (topAnchor.target) tt = GetAnchorEdge(topAnchor, parentTrans, false) - cachedTransform.localPosition.y;
		var region = new Vector4((lt + rt) * 0.5f - mClipOffset.x, (bt + tt) * 0.5f - mClipOffset.y, rt - lt, tt - bt);
		if (!hasClipping || region == baseClipRegion) return;
		baseClipRegion = region;
		RaiseSizeChange();
	}

	protected override void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		list.Remove(this);
		base.OnDisable();
	}

	public void Update()
	{
		UpdateAnchorsIfDue();
	}

	void LateUpdate()
	{
		for (int i = 0; i < widgets.Count; ++i)
			if (widgets[i] != null && widgets[i].enabled) widgets[i].UpdateGeometry();
	}
}
