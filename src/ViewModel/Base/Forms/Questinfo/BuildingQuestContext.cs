/*
 * Fills the quest-info view for building quests with a preview level, an avatar frame, an
 * animation prefab folder and a progress label. Refresh runs the base refresh, then reads the
 * quest's building completion and the required scene object from RequiredObjRef. The two overrides
 * resolve the required type from static data and the required scene object through
 * RequiredSceneObjectHelper.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Forms.Questinfo;
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public class BuildingQuestContext : QuestBaseContext
	{
		public readonly StringProperty Avatar = new StringProperty();
		public readonly StringProperty AnimationPrefabPath = new StringProperty();
		public readonly IntProperty Level = new IntProperty();

		public BuildingQuestContext(UserRef<QuestState> state): base(state)
		{
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);

			var state = QuestStateRef.Get(user);
			var completion = user.Quests.GetCompletionByBuilding(state);
			// Without a building completion the building-specific fields are left untouched and
			// keep whatever they held before.
			if (completion == null)
				return;
			var soType = RequiredObjRef.Get(user);
			Level.Set(BuildingFormatHelper.GetBuildingPreviewLevel(soType.Type, completion.Level));
			Avatar.Set(soType.Type.GraphicsInfo.GetLevelInfo(soType.Level).FrameName);
			// The folder path is built from the type id, so TypeId 12 gives
			// Animation/Sector/b_12/.
			AnimationPrefabPath.Set("Animation/Sector/b_" + soType.TypeId + "/");
			// A CountRequired of exactly 1 uses the single-building progress key, and any other
			// count uses the plural one.
			ProgressText.Set(completion.CountRequired == 1 
				? Localizer.Instance.Localize("forms-questInfo-singleBuildingProgress") 
				: Localizer.Instance.Localize("forms-questInfo-fewBuildingsProgress"));
		}
		
		protected override SceneObjectType GetRequiredSceneObjectType(UserReadContext user, QuestState questState)
		{
			var completion = user.Quests.GetCompletionByBuilding(questState);
			// Looks the type up in static data by the completion's SotId, and returns null when
			// the quest has no building completion.
			return completion == null ? null : StaticData.GetObjectType(completion.SotId);
		}
		
		protected override SceneObject GetRequiredSceneObject(UserReadContext user, QuestState questState)
		{
			return RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, new UserRef<QuestState>(user, questState));
		}
	}
}
