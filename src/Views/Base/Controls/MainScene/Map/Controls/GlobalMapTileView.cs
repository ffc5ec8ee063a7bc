/*
 * Places one sprite tile under a container and moves it to grid cells, each cell being one tile
 * size, so pos (2,3) with tile (256,256) lands at (512,768).
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
public class GlobalMapTileView : MonoBehaviour
{
	public SpriteRenderer SpriteTarget;

	private Vector2 _tileSize;

	private Transform _targeTransform;

	public int TileIndex { get; private set; }

	public MapPosStruct CurrentMapPos { get; private set; }

	private Transform Target
	{
		get { return _targeTransform ?? (_targeTransform = transform); }
	}

	public virtual void Init(Transform parentContainer, Sprite tex, int tileIndex, Vector2 tileTargetSize)
	{
		Target.parent = parentContainer;
		Target.localScale = Vector3.one;

		Target.localPosition = Vector3.zero;

		_tileSize = tileTargetSize;
		TileIndex = tileIndex;

		// Falls back to a SpriteRenderer on the same object; without one, the sprite is not set.
		if (!SpriteTarget)
		{
			SpriteTarget = GetComponent<SpriteRenderer>();
		}

		if (SpriteTarget)
		{
			SpriteTarget.sprite = tex;
		}
	}

	public void Set(MapPosStruct pos)
	{
		CurrentMapPos = pos;
		Target.localPosition = new Vector3(pos.X * _tileSize.x, pos.Y * _tileSize.y);
	}
}
}
