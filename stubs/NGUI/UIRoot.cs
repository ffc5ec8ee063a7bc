// Stand-in for NGUI's UIRoot: the top of the UI, scaled so that manualHeight units span the screen height.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public static readonly List<UIRoot> list = new List<UIRoot>();

	/// <summary>Height of the screen in UI units.</summary>
	public int manualHeight = 1024;

	public int activeHeight { get { return manualHeight; } }

	/// <summary>UI units per pixel for a screen of the given height.</summary>
	public float GetPixelSizeAdjustment(int height)
	{
		return height > 0 ? (float)activeHeight / height : 1f;
	}

	protected virtual void OnEnable() { list.Add(this); }

	protected virtual void OnDisable() { list.Remove(this); }

	void Update()
	{
		// Two world units (an orthographic camera of size 1) cover activeHeight UI units.
		float s = 2f / activeHeight;
		var ls = transform.localScale;
		if (ls.x != s || ls.y != s || ls.z != s) transform.localScale = new Vector3(s, s, s);
	}
}
