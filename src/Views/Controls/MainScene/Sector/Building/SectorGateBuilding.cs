/*
 * Gate image that, besides the base sprite, sets its two wall sprites from the same name with
 * suffixes: gate gives gate_1 for LeftWall and gate_2 for RightWall. A null or empty name sets
 * only the base sprite.
 */
using Assets.Views.Controls.Helpers;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Sector.Building
{
	public class SectorGateBuilding : SectorSlotImage
	{
		public UISprite LeftWall;
		public UISprite RightWall;

		public override void Set(string spriteName, string path)
		{
			base.Set(spriteName, path);

			if (string.IsNullOrEmpty(spriteName))
			{
				return;
			}

			SetSpriteToPart(LeftWall, spriteName + "_1");
			SetSpriteToPart(RightWall, spriteName + "_2");
		}

		private void SetSpriteToPart(UISprite part, string spriteName)
		{
			var atlas = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.Sector).GetAtlas(spriteName);
			// When the Sector atlas holder has no atlas for the name, the wall keeps its current
			// atlas.
			if (atlas != null)
			{
				part.atlas = atlas;
			}
			part.spriteName = spriteName;
		}
	}
}
