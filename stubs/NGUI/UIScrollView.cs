// Stand-in for NGUI's UIScrollView: moves a clipped panel's content by drags, with momentum, kept inside the view.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;

	/// <summary>Which point of the content ResetPosition lines up with the same point of the view.</summary>
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;

	protected Transform mTrans;
	protected UIPanel mPanel;
	protected bool mPressed;
	protected Vector3 mMomentum = Vector3.zero;
	protected Bounds mBounds;
	protected bool mCalculatedBounds;
	protected bool mDragStarted;

	public UIPanel panel { get { return mPanel; } }

	/// <summary>Bounds of the content in the panel's space.</summary>
	public virtual Bounds bounds
	{
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
			}
			return mBounds;
		}
	}

	protected virtual void Awake()
	{
		mTrans = transform;
		mPanel = GetComponent<UIPanel>();
	}

	/// <summary>Lines the content's contentPivot point up with the same point of the view.</summary>
	public virtual void ResetPosition()
	{
		if (mPanel == null) return;
		mCalculatedBounds = false;
		var b = bounds;
		var view = mPanel.worldCorners;
		var vmin = mTrans.InverseTransformPoint(view[0]);
		var vmax = mTrans.InverseTransformPoint(view[2]);
		var pv = NGUIMath.GetPivotOffset(contentPivot);
		var offset = new Vector3(Mathf.Lerp(vmin.x, vmax.x, pv.x) - Mathf.Lerp(b.min.x, b.max.x, pv.x),
			Mathf.Lerp(vmin.y, vmax.y, pv.y) - Mathf.Lerp(b.min.y, b.max.y, pv.y), 0f);
		if (movement == Movement.Horizontal) offset.y = 0f;
		else if (movement == Movement.Vertical) offset.x = 0f;
		mMomentum = Vector3.zero;
		MoveRelative(offset);
	}

	/// <summary>Moves the content by relative (panel space), moving the clip region the other way.</summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		mTrans.localPosition += relative;
		var co = mPanel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		mPanel.clipOffset = co;
	}

	/// <summary>Pulls the content back inside the view; returns whether it had to move.</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		var b = bounds;
		var constraint = mPanel.CalculateConstrainOffset(b.min, b.max);
		if (movement == Movement.Horizontal) constraint.y = 0f;
		else if (movement == Movement.Vertical) constraint.x = 0f;
		if (constraint.sqrMagnitude <= 0.1f) return false;
		if (!instant && dragEffect == DragEffect.MomentumAndSpring)
		{
			SpringPanel.Begin(gameObject, mTrans.localPosition + constraint, 13f);
		}
		else
		{
			MoveRelative(constraint);
			mMomentum = Vector3.zero;
		}
		return true;
	}

	public virtual void Press(bool pressed)
	{
		if (mPanel == null || !enabled) return;
		mCalculatedBounds = false;
		if (pressed)
		{
			mMomentum = Vector3.zero;
			mPressed = true;
			mDragStarted = false;
			var sp = GetComponent<SpringPanel>();
			if (sp != null) sp.enabled = false;
			return;
		}
		mPressed = false;
		if (restrictWithinPanel) RestrictWithinBounds(dragEffect == DragEffect.None);
		if (mDragStarted)
		{
			mDragStarted = false;
			if (onDragFinished != null) onDragFinished();
		}
	}

	/// <summary>Moves the content by the current touch's movement.</summary>
	public virtual void Drag()
	{
		var touch = UICamera.currentTouch;
		if (!mPressed || touch == null || mPanel == null) return;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null) onDragStarted();
		}
		var r = mPanel.root;
		float scale = r != null ? r.GetPixelSizeAdjustment(Screen.height) : 1f;
		var offset = new Vector3(touch.delta.x * scale, touch.delta.y * scale, 0f);
		if (movement == Movement.Horizontal) offset.y = 0f;
		else if (movement == Movement.Vertical) offset.x = 0f;
		if (dragEffect != DragEffect.None)
			mMomentum = Vector3.Lerp(mMomentum, offset / Mathf.Max(Time.unscaledDeltaTime, 0.001f), 0.5f);
		MoveRelative(offset);
		if (restrictWithinPanel && dragEffect != DragEffect.MomentumAndSpring) RestrictWithinBounds(true);
	}

	/// <summary>Keeps the content moving by its momentum after release, slowing down.</summary>
	protected virtual void LateUpdate()
	{
		if (mPanel == null || mPressed || mMomentum.magnitude <= 0.0001f) return;
		float delta = Time.unscaledDeltaTime;
		MoveRelative(mMomentum * delta);
		mMomentum = Vector3.Lerp(mMomentum, Vector3.zero, Mathf.Clamp01(9f * delta));
		if (mMomentum.magnitude <= 0.0001f) mMomentum = Vector3.zero;
		if (restrictWithinPanel && RestrictWithinBounds(dragEffect == DragEffect.None)) mMomentum = Vector3.zero;
	}
}
