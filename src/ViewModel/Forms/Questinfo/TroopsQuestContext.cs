/*
 * Presents a troop-training quest. Initialize resolves the troop purchase object from the first
 * completion's troop type, and Refresh uses it to set the progress text, the reward button state
 * and the progress subcontext. Every method reads Completions[0].ByTroops and expects it to be
 * present.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Forms.Questinfo
{
	public class TroopsQuestContext : QuestBaseContext
	{
		public readonly QuestProgressContext UpgradeContext = new QuestProgressContext();
		public readonly BoolProperty ShowProgress = new BoolProperty();
		public readonly BoolProperty Completed = new BoolProperty();
		public readonly BoolProperty ShowDescriptionText = new BoolProperty();
		public readonly IntProperty RewardButtonStateIndex = new IntProperty();

		public TroopsQuestContext(UserRef<QuestState> state) : base(state)
		{
		}

		// The base refresh takes the required object from here.
		protected override SceneObject GetRequiredSceneObject(UserReadContext user, QuestState questState)
		{
			return RequiredSceneObjectHelper.GetTroopsQuestSceneObject(user,
				StaticData.GetObjectType((int)questState.Completions[0].ByTroops.TroopsTypeId));
		}

		protected override void Initialize(UserReadContext user)
		{
			// This is the same lookup as GetRequiredSceneObject, kept in RequiredObjRef for later
			// refreshes.
			var building = RequiredSceneObjectHelper.GetTroopsQuestSceneObject(user,
			                                                                   StaticData.GetObjectType(
				                                                                   (int)
				                                                                   QuestStateRef.Get(user)
				                                                                      .Completions[0].ByTroops
				                                                                      .TroopsTypeId));

			RequiredObjRef = new UserRef<SceneObject>(user, building);
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);

			var questState = QuestStateRef.Get(user);

			// One required unit uses the train-troop text, and any other count uses the common
			// progress text.
			ProgressText.Set(questState.Completions[0].ByTroops.CountRequired == 1
							? Localizer.Instance.Localize("forms-questInfo-trainTroopProgress")
							: Localizer.Instance.Localize("forms-questInfo-commonProgress"));

			CheckForComplition(user, questState.StateId);

			UpgradeContext.Set(QuestStateRef);
			UpgradeContext.SetRequiredObject(RequiredObjRef);

			var troopsInt = questState.Completions[0].ByTroops;
			var hasSupportSkill = StaticData.GetObjectType((int)troopsInt.TroopsTypeId).TroopsInfo.SupportParameters != null;
			
			// Progress is hidden for a single required unit of a type with support parameters, or
			// once the quest is completed. For example, a quest that needs two units and is not
			// yet completed keeps progress shown.
			var troopsShowProgress = (troopsInt.CountRequired == 1 && hasSupportSkill) || questState.StateId == QuestStateId.Completed;

			ShowProgress.Set(!troopsShowProgress);
		}

		public virtual void CheckForComplition(UserReadContext user, QuestStateId stateId)
		{
			var questState = QuestStateRef.Get(user);

			if(stateId == QuestStateId.Completed)
			{
				// A completed quest whose built count differs from the required count gets button
				// state 2 and no completion display. A matching count gets state 0, the completed
				// flag and the outro text.
				if(questState.Completions[0].ByTroops.CountRequired != questState.Completions[0].ByTroops.CountBuilt)
				{
					RewardButtonStateIndex.Set(2);
				}
				else
				{
					RewardButtonStateIndex.Set(0);
					Completed.Set(true);
					DescriptionText.Set(user.Quests[questState.QuestId].OutroText ?? string.Empty);
					ShowDescriptionText.Set(stateId == QuestStateId.Completed && !string.IsNullOrEmpty(DescriptionText));
				}
			}
		}
	}
}
