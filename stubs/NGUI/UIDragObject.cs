// Stand-in for NGUI's UIDragObject: moves its target by the drags on this object.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
	public Transform target;

	void OnDrag(Vector2 delta)
	{
		if (enabled && target != null) target.localPosition += new Vector3(delta.x, delta.y, 0f);
	}
}
