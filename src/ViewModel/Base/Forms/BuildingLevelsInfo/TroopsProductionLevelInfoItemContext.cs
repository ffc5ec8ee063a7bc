/*
 * Marks level rows whose finished troops move to the bunker, setting a localized text and turning
 * on its glow.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.BuildingLevelsInfo
{
	public class TroopsProductionLevelInfoItemContext : BuildingLevelInfoItemContext
	{
		public override void SetBonuses(UserReadContext user)
		{
			base.SetBonuses(user);
			SceneObject sceneObject = SceneObjectRef.Get(user);
			BuildingLevelInfo levelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(Level);
			// A null or empty list leaves ExtraText and the glow untouched.
			if (levelInfo.TroopsMovedToBunkerAfterFinished != null && levelInfo.TroopsMovedToBunkerAfterFinished.Count > 0)
			{
				ExtraText.SetLocalizedValue("items-buildingLevelInfo-sentToCatacombs");
				GlowExtraText.Set(true);
			}
		}
	}
}
