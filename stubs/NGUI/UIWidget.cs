// Stand-in for NGUI's UIWidget: keeps size, pivot, depth, colour, alpha and HSV; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public enum AspectRatioSource
	{
		Free,
		BasedOnWidth,
		BasedOnHeight,
	}

	public delegate void OnDimensionsChanged();

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	[SerializeField] protected Material mMat;
	[SerializeField] protected Vector3 mHsv = UIGeometry.HSVzero;

	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;

	/// <summary>Called when the widget's width or height changes.</summary>
	public OnDimensionsChanged onChange;

	/// <summary>Vertices, UVs and colours filled by OnFill.</summary>
	public UIGeometry geometry = new UIGeometry();

	protected bool mChanged = true;
	UIPanel mPanel;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(cachedTransform);
			return mPanel;
		}
	}

	public virtual Color color
	{
		get { return mColor; }
		set
		{
			if (mColor == value) return;
			mColor = value;
			MarkAsChanged();
		}
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			if (mColor.a == value) return;
			mColor.a = value;
			MarkAsChanged();
		}
	}

	public override float finalAlpha
	{
		get { return panel != null ? mColor.a * panel.finalAlpha : mColor.a; }
	}

	/// <summary>Hue shift, saturation and brightness applied to the widget's colours.</summary>
	public Vector3 Hsv
	{
		get { return mHsv; }
		set
		{
			if (mHsv == value) return;
			mHsv = value;
			MarkAsChanged();
		}
	}

	public float HueShift { get { return mHsv.x; } }
	public float Saturation { get { return mHsv.y; } }
	public float Brightness { get { return mHsv.z; } }

	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			// The corners stay where they are; the transform moves to the new pivot.
			var before = worldCorners[0];
			mPivot = value;
			var after = worldCorners[0];
			cachedTransform.position += before - after;
			MarkAsChanged();
		}
	}

	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth == value) return;
			mDepth = value;
			MarkAsChanged();
		}
	}

	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(mWidth, value); }
	}

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	public virtual Material material
	{
		get { return mMat; }
		set
		{
			if (mMat == value) return;
			mMat = value;
			MarkAsChanged();
		}
	}

	/// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] localCorners
	{
		get
		{
			var po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
			float x1 = x0 + mWidth, y1 = y0 + mHeight;
			return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			var c = localCorners;
			for (int i = 0; i < 4; ++i) c[i] = cachedTransform.TransformPoint(c[i]);
			return c;
		}
	}

	public Vector3 worldCenter
	{
		get { var c = worldCorners; return Vector3.Lerp(c[0], c[2], 0.5f); }
	}

	/// <summary>
	/// keepAspectRatio is ignored here; in NGUI, BasedOnWidth with aspectRatio 2 makes width 200
	/// give height 100.
	/// </summary>
	public void SetDimensions(int w, int h)
	{
		w = Mathf.Max(w, minWidth);
		h = Mathf.Max(h, minHeight);
		if (mWidth == w && mHeight == h) return;
		mWidth = w;
		mHeight = h;
		MarkAsChanged();
		OnDimensionsChangedInternal();
	}

	void OnDimensionsChangedInternal()
	{
		RaiseSizeChange();
		if (onChange != null) onChange();
	}

	/// <summary>Asks for the geometry to be filled again on the panel's next update.</summary>
	public virtual void MarkAsChanged()
	{
		mChanged = true;
	}

	public override void Invalidate(bool includeChildren)
	{
		MarkAsChanged();
		if (!includeChildren) return;
		foreach (var w in GetComponentsInChildren<UIWidget>())
			if (w != this) w.MarkAsChanged();
	}

	/// <summary>Fills the geometry when it has changed. Returns whether it was filled.</summary>
	public bool UpdateGeometry()
	{
		if (!mChanged) return false;
		mChanged = false;
		geometry.Clear();
		OnFill(geometry.verts, geometry.uvs, geometry.cols);
		return true;
	}

	/// <summary>Writes the widget's vertices; there is no renderer to hand them to.</summary>
	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }

	/// <summary>Hands UVs changed in place to the draw call; the stand-in has no draw calls.</summary>
	public void UpdateDrawCallUVDirectly() { }

	protected override void OnAnchor()
	{
		var trans = cachedTransform;
		var parentTrans = trans.parent;
		var pos = trans.localPosition;
		var po = pivotOffset;

		float lt = pos.x - po.x * mWidth, rt = lt + mWidth;
		float bt = pos.y - po.y * mHeight, tt = bt + mHeight;

		bool l = leftAnchor.target, r = rightAnchor.target, b = bottomAnchor.target, t = topAnchor.target;
		if (l) lt = GetAnchorEdge(leftAnchor, parentTrans, true);
		if (r) rt = GetAnchorEdge(rightAnchor, parentTrans, true);
		if (l && !r) rt = lt + mWidth;
		if (r && !l) lt = rt - mWidth;
		if (b) bt = GetAnchorEdge(bottomAnchor, parentTrans, false);
		if (t) tt = GetAnchorEdge(topAnchor, parentTrans, false);
		if (b && !t) tt = bt + mHeight;
		if (t && !b) bt = tt - mHeight;

		var newPos = new Vector3(Mathf.Lerp(lt, rt, po.x), Mathf.Lerp(bt, tt, po.y), pos.z);
		if (newPos != pos)
		{
			trans.localPosition = newPos;
			RaisePositionChange();
		}
		SetDimensions(Mathf.RoundToInt(rt - lt), Mathf.RoundToInt(tt - bt));
	}

	protected override void Awake()
	{
		base.Awake();
		mPanel = null;
	}

	protected override void OnInit()
	{
		base.OnInit();
		mPanel = null;
		if (panel != null) panel.AddWidget(this);
	}

	protected override void OnDisable()
	{
		if (mPanel != null) mPanel.RemoveWidget(this);
		mPanel = null;
		base.OnDisable();
	}

	protected virtual void Update()
	{
		UpdateAnchorsIfDue();
	}
}
