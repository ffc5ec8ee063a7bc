// Stand-in for NGUI's UIRect: the anchored rectangle that widgets and panels share.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
	}

	/// <summary>
	/// One edge tied to a target: the edge sits at relative (0 = the target's left/bottom side,
	/// 1 = its right/top side) plus absolute units.
	/// </summary>
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		[NonSerialized] public UIRect rect;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		/// <summary>
		/// Given the edge's distances to the target's low side, centre and high side, anchors it
		/// to the closest of the three (the later one on a tie) at that distance.
		/// </summary>
		public void SetToNearest(float abs0, float abs1, float abs2)
		{
			float rel = 0f, abs = abs0;
			if (Mathf.Abs(abs1) <= Mathf.Abs(abs)) { rel = 0.5f; abs = abs1; }
			if (Mathf.Abs(abs2) <= Mathf.Abs(abs)) { rel = 1f; abs = abs2; }
			relative = rel;
			absolute = Mathf.FloorToInt(abs + 0.5f);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	/// <summary>Raised after the rectangle's width or height changed.</summary>
	public event Action OnSizeChanged;

	/// <summary>Raised after the anchors moved the rectangle.</summary>
	public event Action OnPositionChanged;

	protected bool mStarted;
	protected bool mUpdateAnchors = true;
	Transform mTrans;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public UIRect parent { get { return NGUITools.FindInParents<UIRect>(cachedTransform.parent); } }

	public UIRoot root { get { return NGUITools.FindInParents<UIRoot>(cachedTransform); } }

	public bool isAnchored
	{
		get { return leftAnchor.target || rightAnchor.target || topAnchor.target || bottomAnchor.target; }
	}

	public bool isFullyAnchored
	{
		get { return leftAnchor.target && rightAnchor.target && topAnchor.target && bottomAnchor.target; }
	}

	public abstract float alpha { get; set; }

	/// <summary>Alpha after the parents' alpha is applied.</summary>
	public abstract float finalAlpha { get; }

	/// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
	public abstract Vector3[] worldCorners { get; }

	/// <summary>Middles of the left, top, right and bottom sides in the space of relativeTo.</summary>
	public virtual Vector3[] GetSides(Transform relativeTo)
	{
		var c = worldCorners;
		var sides = new Vector3[4];
		sides[0] = Vector3.Lerp(c[0], c[1], 0.5f);
		sides[1] = Vector3.Lerp(c[1], c[2], 0.5f);
		sides[2] = Vector3.Lerp(c[2], c[3], 0.5f);
		sides[3] = Vector3.Lerp(c[3], c[0], 0.5f);
		if (relativeTo != null)
			for (int i = 0; i < 4; ++i) sides[i] = relativeTo.InverseTransformPoint(sides[i]);
		return sides;
	}

	public virtual void Invalidate(bool includeChildren) { }

	protected void RaiseSizeChange()
	{
		if (OnSizeChanged != null) OnSizeChanged();
	}

	protected void RaisePositionChange()
	{
		if (OnPositionChanged != null) OnPositionChanged();
	}

	/// <summary>Anchors all four edges to the target's edges.</summary>
	public void SetAnchor(GameObject go)
	{
		SetAnchor(go, 0, 0, 0, 0);
	}

	/// <summary>Anchors all four edges to the target's edges, moved by the given units.</summary>
	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		var t = go != null ? go.transform : null;
		leftAnchor.Set(t, 0f, left);
		rightAnchor.Set(t, 1f, right);
		bottomAnchor.Set(t, 0f, bottom);
		topAnchor.Set(t, 1f, top);
		ResetAnchors();
	}

	/// <summary>Looks up the rectangles of the anchor targets again.</summary>
	public void ResetAnchors()
	{
		leftAnchor.rect = leftAnchor.target ? leftAnchor.target.GetComponent<UIRect>() : null;
		rightAnchor.rect = rightAnchor.target ? rightAnchor.target.GetComponent<UIRect>() : null;
		bottomAnchor.rect = bottomAnchor.target ? bottomAnchor.target.GetComponent<UIRect>() : null;
		topAnchor.rect = topAnchor.target ? topAnchor.target.GetComponent<UIRect>() : null;
		mUpdateAnchors = true;
	}

	public void ResetAndUpdateAnchors()
	{
		ResetAnchors();
		UpdateAnchors();
	}

	/// <summary>Applies the anchors now.</summary>
	public void UpdateAnchors()
	{
		if (isAnchored) OnAnchor();
	}

	/// <summary>Moves and sizes the rectangle to follow its anchors.</summary>
	protected abstract void OnAnchor();

	/// <summary>Position of an anchored edge in the space of relativeTo; horizontal for left/right.</summary>
	protected float GetAnchorEdge(AnchorPoint ap, Transform relativeTo, bool horizontal)
	{
		if (ap.rect == null) ap.rect = ap.target.GetComponent<UIRect>();
		float from, to;
		if (ap.rect != null)
		{
			var sides = ap.rect.GetSides(relativeTo);
			from = horizontal ? sides[0].x : sides[3].y;
			to = horizontal ? sides[2].x : sides[1].y;
		}
		else
		{
			var p = ap.target.position;
			if (relativeTo != null) p = relativeTo.InverseTransformPoint(p);
			from = to = horizontal ? p.x : p.y;
		}
		return Mathf.Lerp(from, to, ap.relative) + ap.absolute;
	}

	/// <summary>Runs the anchors when they are due: every frame, or once after enabling.</summary>
	protected void UpdateAnchorsIfDue()
	{
		if (!mUpdateAnchors) return;
		mUpdateAnchors = updateAnchors == AnchorUpdate.OnUpdate;
		UpdateAnchors();
	}

	protected virtual void Awake() { }

	protected virtual void OnEnable()
	{
		mUpdateAnchors = true;
		if (mStarted) OnInit();
	}

	protected virtual void OnDisable() { }

	protected void Start()
	{
		mStarted = true;
		OnInit();
		OnStart();
	}

	/// <summary>Runs on the first Start and on every later enable.</summary>
	protected virtual void OnInit()
	{
		ResetAnchors();
	}

	protected virtual void OnStart() { }
}
