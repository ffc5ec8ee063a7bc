/*
 * Resolves the scene object a quest's info form should point at: a building, a technology, or a
 * troop type offered for purchase. GetRequiredSceneObject checks the first completion's building,
 * technology and troops parts in that order, and it hands building quests to
 * GetConstructionQuestSceneObject. The overloads that take a plain QuestState wrap it in a UserRef
 * for the given user and forward the call. Every path reads only Completions[0], so later
 * completions never change the result.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;

namespace Assets.ViewModel.Forms.Questinfo
{
	public static class RequiredSceneObjectHelper
	{
		#region construction object
		/// <summary>
		/// For New and Completed quests this returns the purchase object for the building type.
		/// While the quest is in progress it prefers an existing building and falls back to that
		/// purchase object. Any other state gives null.
		/// </summary>
		public static SceneObject GetConstructionQuestSceneObject(UserReadContext user, UserRef<QuestState> questState)
		{
			if(questState.IsNull)
				return null;

			var state = questState.Get(user);

			switch(state.StateId)
			{
				case QuestStateId.New:
				case QuestStateId.Completed:
					return user.Buying.GetBuyingObject(StaticData.GetObjectType(state.Completions[0].ByBuilding.SotId));
				case QuestStateId.InProgress:
					var completion = state.Completions[0].ByBuilding;

					if(completion == null)
						return null;

					// When one building is required, level 1 means a building still under
					// construction, and higher levels are looked up through
					// GetBuildingWithMaxLevel.
					if(completion.CountRequired == 1)
					{
						var sceneObject = completion.Level == 1
							? user.Sector.GetBuildingInConstructionProgress(true).FirstOrDefault(so => so.Type.Id == completion.SotId)
							: user.Sector.GetBuildingWithMaxLevel(completion.SotId, 0, completion.Level);

						return sceneObject ?? user.Buying.GetBuyingObject(StaticData.GetObjectType(state.Completions[0].ByBuilding.SotId));
					}

					#region если несколько объектов
					// This branch handles several required buildings. It returns null if the type
					// carries no building info.
					var sceneObjectType = user.Buying.GetBuyingObject(StaticData.GetObjectType(state.Completions[0].ByBuilding.SotId));
					if(sceneObjectType.Type.BuildingInfo == null)
						return null;

					var levelInfo = sceneObjectType.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(1);

					// This reads as (Resources set and non-zero) or StorageLimit non-zero, because
					// && binds tighter than ||. Only then is an existing building one level below
					// the target preferred; for example, a required level of 3 picks a level-2
					// building.
					if(levelInfo.Resources != null && !levelInfo.Resources.Equals(Resources.Zero) || !levelInfo.StorageLimit.Equals(Resources.Zero))
					{
						var building =
							user.Sector
								.GetBuildings(completion.SotId, 1)
								.FirstOrDefault(so => so.Level == state.Completions[0].ByBuilding.Level - 1);
						return building ?? sceneObjectType;
					}
					#endregion

					return sceneObjectType;
			}
			return null;
		}
		#endregion

		#region technology object
		public static SceneObject GetTechnologyQuestSceneObject(UserReadContext user, UserRef<QuestState> questState)
		{
			var state = questState.Get(user);

			// Indexes the user's technologies by the first completion's SotId, or gives null when
			// there are no completions.
			return !questState.IsNull && state.Completions != null ? user.Technologies[state.Completions[0].ByTechnology.SotId] : null;
		}
		#endregion


		#region troops object
		public static SceneObject GetTroopsQuestSceneObject(UserReadContext user, SceneObjectType scType)
		{
			return user.Buying.GetBuyingObject(scType);
		}
		#endregion

		public static SceneObject GetRequiredSceneObject(UserReadContext user, QuestState questState)
		{
			return GetRequiredSceneObject(user, new UserRef<QuestState>(user, questState));
		}

		public static SceneObject GetConstructionQuestSceneObject(UserReadContext user, QuestState questState)
		{
			return GetConstructionQuestSceneObject(user, new UserRef<QuestState>(user, questState));
		}

		public static SceneObject GetTechnologyQuestSceneObject(UserReadContext user, QuestState questState)
		{
			return GetTechnologyQuestSceneObject(user, new UserRef<QuestState>(user, questState));
		}

		public static SceneObject GetRequiredSceneObject(UserReadContext user, UserRef<QuestState> questState)
		{
			var state = questState.Get(user);
			if(state.Completions == null)
			{
				return null;
			}

			if(state.Completions[0].ByBuilding != null)
			{
				return RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, questState);
			}

			if(state.Completions[0].ByTechnology != null)
			{
				var srcTypeId = state.Completions[0].ByTechnology.SotId;
				return user.Technologies[srcTypeId];
			}

			// Troop quests map TroopsTypeId to its object type and return the purchase object for
			// that type.
			if(state.Completions[0].ByTroops != null)
			{
				return
					user.Buying.GetBuyingObject(
						StaticData.GetObjectType((int)state.Completions[0].ByTroops.TroopsTypeId));
			}

			return null;
		}
	}

}
