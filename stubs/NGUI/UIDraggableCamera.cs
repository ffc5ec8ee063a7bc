// Stand-in for NGUI's UIDraggableCamera: an orthographic camera moved by drags, with momentum, kept inside the widgets under rootForBounds.
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
	/// <summary>The camera's view is kept inside the bounds of the widgets under this transform.</summary>
	public Transform rootForBounds;

	/// <summary>How much the camera moves per unit of drag on each axis.</summary>
	public Vector2 scale = Vector2.one;

	protected Camera mCam;
	protected Transform mTrans;
	protected bool mPressed;
	protected Vector2 mMomentum = Vector2.zero;

	protected virtual void Start()
	{
		mCam = GetComponent<Camera>();
		mTrans = transform;
	}

	/// <summary>Moves the camera back inside rootForBounds; returns whether it had to move.</summary>
	public bool ConstrainToBounds(bool immediate)
	{
		if (mTrans == null || mCam == null || rootForBounds == null) return false;
		var b = NGUIMath.CalculateRelativeWidgetBounds(null, rootForBounds);
		float halfHeight = mCam.orthographicSize;
		float halfWidth = Screen.height > 0 ? halfHeight * Screen.width / Screen.height : halfHeight;
		var pos = mTrans.position;
		var offset = new Vector3(
			NGUIMath.ConstrainAxis(b.min.x, b.max.x, pos.x - halfWidth, pos.x + halfWidth),
			NGUIMath.ConstrainAxis(b.min.y, b.max.y, pos.y - halfHeight, pos.y + halfHeight), 0f);
		if (offset.sqrMagnitude <= 0f) return false;
		// Moving the content by offset is the same as moving the camera the other way.
		mTrans.position = pos - offset;
		return true;
	}

	/// <summary>Drops the momentum left by the last drag, so the camera stops where a constraint put it.</summary>
	public void StopDragByConstrain()
	{
		mMomentum = Vector2.zero;
	}

	public void Press(bool isPressed)
	{
		mPressed = isPressed;
		if (isPressed) mMomentum = Vector2.zero;
		else ConstrainToBounds(false);
	}

	/// <summary>Moves the camera opposite to a drag of delta pixels.</summary>
	public void Drag(Vector2 delta)
	{
		if (mTrans == null || mCam == null) return;
		float unitsPerPixel = Screen.height > 0 ? 2f * mCam.orthographicSize / Screen.height : 0f;
		var move = new Vector2(-delta.x * scale.x, -delta.y * scale.y) * unitsPerPixel;
		mTrans.position += new Vector3(move.x, move.y, 0f);
		mMomentum = Vector2.Lerp(mMomentum, move / Mathf.Max(Time.unscaledDeltaTime, 0.001f), 0.5f);
		ConstrainToBounds(true);
	}

	void Update()
	{
		if (mTrans == null || mPressed || mMomentum.magnitude <= 0.0001f) return;
		float delta = Time.unscaledDeltaTime;
		mTrans.position += new Vector3(mMomentum.x, mMomentum.y, 0f) * delta;
		mMomentum = Vector2.Lerp(mMomentum, Vector2.zero, Mathf.Clamp01(9f * delta));
		if (mMomentum.magnitude <= 0.0001f || ConstrainToBounds(true)) mMomentum = Vector2.zero;
	}
}
