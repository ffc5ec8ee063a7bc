// Stand-in for NGUI's UIGeometry: the vertex, UV and colour lists that a widget fills.
using UnityEngine;

public class UIGeometry
{
	/// <summary>The HSV that changes nothing: no hue shift, saturation 1, brightness 1.</summary>
	public static readonly Vector3 HSVzero = new Vector3(0f, 1f, 1f);

	public BetterList<Vector3> verts = new BetterList<Vector3>();
	public BetterList<Vector2> uvs = new BetterList<Vector2>();
	public BetterList<Color32> cols = new BetterList<Color32>();

	public void Clear()
	{
		verts.Clear();
		uvs.Clear();
		cols.Clear();
	}
}
