// Stand-in for NGUI's UIDragCamera: hands presses and drags on an object to a draggable camera.
using UnityEngine;

public class UIDragCamera : MonoBehaviour
{
	public UIDraggableCamera draggableCamera;

	void Awake()
	{
		if (draggableCamera == null) draggableCamera = NGUITools.FindInParents<UIDraggableCamera>(transform);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null) draggableCamera.Press(isPressed);
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null) draggableCamera.Drag(delta);
	}
}
