// Stand-in for NGUI's NGUITools: adding children, activity checks and the screen size.
using UnityEngine;

public static class NGUITools
{
	public static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

	/// <summary>Clones the prefab under parent at the parent's origin, taking the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = (GameObject)Object.Instantiate(prefab);
		if (go == null || parent == null) return go;
		var t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
		return go;
	}

	public static bool GetActive(GameObject go)
	{
		return go && go.activeInHierarchy;
	}

	public static void SetActiveSelf(GameObject go, bool state)
	{
		go.SetActive(state);
	}

	/// <summary>Marks an object as modified for the editor; a running player has nothing to save.</summary>
	public static void SetDirty(Object obj) { }

	/// <summary>The first component of type T on trans or on one of its parents.</summary>
	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (var t = trans; t != null; t = t.parent)
		{
			var comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}
}
