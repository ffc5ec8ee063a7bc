using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BuildingLevelsInfo
{
	public class BuildingLevelInfoItemContext : SimpleContext, ISettableContext2<BuildingLevelInfoItemContext.State>
	{
		protected const BuildingInfoHelper.BuildingBonusType BonusType = BuildingInfoHelper.BuildingBonusType.CurrentLevel;

		public readonly ResourcePerfomanceContext ResourcesInfo = new ResourcePerfomanceContext();

		public readonly BuildingBonusesContext Bonuses = new BuildingBonusesContext();

		public readonly IntProperty DescriptionTypeId = new IntProperty();

		public readonly StringProperty LevelText = new StringProperty();

		public readonly StringProperty ExtraText = new StringProperty();

		public readonly BoolProperty GlowExtraText = new BoolProperty();

		public readonly BoolProperty IsDoesNotStore = new BoolProperty();

		public readonly BoolProperty IsCurrentLevel = new BoolProperty();

		public readonly BoolProperty IsMaxLevel = new BoolProperty();

		protected UserRef<SceneObject> SceneObjectRef;

		protected int Level;

		/// <summary>
		/// A DescriptionTypeId given in the state wins; otherwise it is derived from the object's
		/// state for this level.
		/// </summary>
		public void Set(UserReadContext user, State state)
		{
			SceneObjectRef = new UserRef<SceneObject>(user, state.SceneObject);
			SceneObject sceneObject = SceneObjectRef.Get(user);
			Level = state.Level;
			int? typeId = state.DescriptionTypeId;
			if (!typeId.HasValue)
			{
				BuildingInfoHelper.BuildingStateType stateType = BuildingInfoHelper.GetBuildingStateType(user, state.SceneObject, out _);
				typeId = new int?((int)BuildingInfoHelper.GetBuildingDescriptionType(state.SceneObject, state.Level, false, BuildingInfoHelper.BuildingBonusType.CurrentLevel, stateType));
			}
			DescriptionTypeId.Set(typeId.Value);
			LevelText.Set((long)Level);
			IsCurrentLevel.Set(sceneObject.Level == Level);
			// The max-level flag is never set on the row for the current level, even when the
			// building is already at max.
			IsMaxLevel.Set(!IsCurrentLevel.Value && sceneObject.MaxLevel == Level);
			SetBonuses(user);
		}

		/// <summary>
		/// Subclasses call the base first so that Bonuses.CurrLevelBonus is filled before they read
		/// it.
		/// </summary>
		public virtual void SetBonuses(UserReadContext user)
		{
			SceneObject sceneObject = SceneObjectRef.Get(user);
			BuildingBonus bonus = BuildingBonus.GetBonus(sceneObject.Type, Level, null, null);
			Bonuses.Set(sceneObject, Level, bonus, BuildingInfoHelper.BuildingBonusType.CurrentLevel);
		}

		public class State
		{
			public SceneObject SceneObject;

			public int Level;

			public int? DescriptionTypeId;
		}
	}
}
