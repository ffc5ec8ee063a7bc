// Stand-in for NGUI's UIAtlas: the list of sprites that an atlas holds; the atlas art is not shipped.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public List<string> spriteNamesList
	{
		get
		{
			var names = new List<string>(spriteList.Count);
			foreach (var s in spriteList) names.Add(s.name);
			return names;
		}
	}

	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (var s in spriteList)
			if (s.name == name) return s;
		return null;
	}
}
