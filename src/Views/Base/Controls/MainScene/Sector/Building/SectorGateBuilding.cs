/*
 * Sets the gate's main sprite through the base and, for a non-empty name, the two wall sprites
 * named with suffixes _1 and _2. Each wall takes the sector atlas containing its sprite when one
 * is found and otherwise keeps its current atlas.
 */
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Views.Controls.Helpers;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
    public class SectorGateBuilding : SectorSlotImage
    {
        public UISprite LeftWall;
        public UISprite RightWall;

        public override void Set(string spriteName, string path, SectorBuildingInfoContext.BuildingState state)
        {
            base.Set(spriteName, path, state);

            if (string.IsNullOrEmpty(spriteName)) return;

            SetSpriteToPart(LeftWall, spriteName + "_1");
            SetSpriteToPart(RightWall, spriteName + "_2");
        }

        private void SetSpriteToPart(UISprite part, string spriteName)
        {
            var validAtlas = AtlasHolderBehavior.GetHolderByType(AtlasHolderBehavior.AtlasTypes.Sector).GetAtlas(spriteName);
            if (validAtlas != null) part.atlas = validAtlas;
            part.spriteName = spriteName;
        }
    }
}
