/*
 * Technology icon binding that picks the atlas per sprite from a list: it formats the sprite name,
 * then asks MultiSpriteMultiAtlasBinding for the atlas that holds that name.
 */
using System.Collections.Generic;
using Assets.Views.NGUI.Extensions.Bindings.UI;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
	[AddComponentMenu("Braredex/Bindings/Game/Technology Multi Atlas Icon Binding")]
	public class TechnologyMultiAtlasIconBinding : TechnologyIconBinding
	{
		public List<UIAtlas> Atlases;

		protected override void SetContentFrame(long contentId)
		{
			if (SpriteReceiver == null)
			{
				return;
			}

			SpriteReceiver.spriteName = string.Format(Template, contentId);
			// The name must be set first because the atlas lookup uses it.
			SpriteReceiver.atlas = MultiSpriteMultiAtlasBinding.GetUiAtlas(Atlases, SpriteReceiver.spriteName);
			SpriteReceiver.GetAtlasSprite();
		}
	}
}
