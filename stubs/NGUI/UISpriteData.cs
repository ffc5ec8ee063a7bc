// Stand-in for NGUI's UISpriteData: one sprite's name and size in its atlas.
using System;

[Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int x;
	public int y;
	public int width;
	public int height;
}
