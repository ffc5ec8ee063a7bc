/*
 * Fits a sprite to its parent widget while keeping the aspect ratio of the sprite's atlas image
 * rather than the sprite's current size.
 */
using UnityEngine;

namespace Assets.Views.Controls
{
	/// <summary>
	/// Класс контроллирует размеры спрайта в зависимости от родительского объекта.
	/// </summary>
	[RequireComponent(typeof (UISprite))]
	public class SpriteSizeController : WidgetSizeController
	{
		private UISprite _receiver;
		private string _prevSpriteName;

		protected override UIWidget FindTarget()
		{
			_receiver = GetComponent<UISprite>();
			return _receiver;
		}

		protected override void TargetOnChange()
		{
			if (_prevSpriteName != _receiver.spriteName)
			{
				UISpriteData spriteData = _receiver.GetAtlasSprite();
				_prevSpriteName = _receiver.spriteName;
				// Recomputed only when the sprite name changes, e.g. a 200x100 atlas image gives
				// 2.0; without atlas data the ratio is 1.
				OriginalRatio = (spriteData == null) ? 1.0f : (float) spriteData.width/spriteData.height;
			}

			ParentChanged();
		}
	}
}
