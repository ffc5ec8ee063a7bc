/*
 * Adds storage details to a mine's level row, only for a built resource building whose level
 * defines resources.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingInfo;

namespace Assets.ViewModel.Base.Forms.BuildingLevelsInfo
{
	public class MineLevelInfoItemContext : BuildingLevelInfoItemContext
	{
		public override void SetBonuses(UserReadContext user)
		{
			base.SetBonuses(user);
			SceneObject sceneObject = SceneObjectRef.Get(user);
			BuildingLevelInfo levelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(Level);
			BuildingTypeInfo buildingInfo = sceneObject.Type.BuildingInfo;
			if (sceneObject.IsBuilt && buildingInfo.IsResource && levelInfo.Resources != null)
			{
				// Passing the row's level pins ResourcesInfo to that level, so it does not
				// subscribe to live updates.
				ResourcesInfo.Set(SceneObjectRef, Level);
				// A missing or empty storage limit marks the level as not storing.
				IsDoesNotStore.Set(levelInfo.LocalStorageLimit == null || levelInfo.LocalStorageLimit.IsEmpty());
			}
		}
	}
}
