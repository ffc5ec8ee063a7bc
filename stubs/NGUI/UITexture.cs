// Stand-in for NGUI's UITexture: a widget showing a whole texture or a part of it.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture
	{
		get { return mTexture; }
		set
		{
			if (mTexture == value) return;
			mTexture = value;
			MarkAsChanged();
		}
	}

	/// <summary>The part of the texture shown, in 0..1 texture coordinates.</summary>
	public Rect uvRect
	{
		get { return mRect; }
		set
		{
			if (mRect == value) return;
			mRect = value;
			MarkAsChanged();
		}
	}

	/// <summary>Sizes the widget to the shown part of the texture in pixels.</summary>
	public void MakePixelPerfect()
	{
		if (mTexture == null) return;
		SetDimensions(Mathf.RoundToInt(mTexture.width * mRect.width), Mathf.RoundToInt(mTexture.height * mRect.height));
	}
}
