// Stand-in for NGUI's UICamera: the event camera; there is no input, so no touch is ever current.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Mouse,
		Touch,
		Controller,
	}

	/// <summary>One pointer: the object under it, the object it pressed, and its last movement.</summary>
	public class MouseOrTouch
	{
		public GameObject current;
		public GameObject pressed;
		public Vector2 pos;
		public Vector2 delta;
	}

	public static ControlScheme currentScheme = ControlScheme.Touch;
	public static MouseOrTouch currentTouch;
	public static GameObject hoveredObject;
	public static GameObject selectedObject;
	public static Camera currentCamera;

	void OnEnable()
	{
		if (currentCamera == null) currentCamera = GetComponent<Camera>();
	}
}
