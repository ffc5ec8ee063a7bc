/*
 * Presents a technology quest. Initialize stores the technology resolved from the current quest
 * state, and Refresh uses it to fill the progress text, the completion state and the progress
 * subcontext.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Quests;

namespace Assets.ViewModel.Forms.Questinfo
{
	public class TechnologyQuestContext : QuestBaseContext
	{
		public readonly QuestProgressContext UpgradeContext = new QuestProgressContext();

		public TechnologyQuestContext()
		{
		}

		protected override void Initialize(UserReadContext user)
		{
			// The technology is resolved once here, and Refresh reads this reference on each pass
			// instead of searching again.
			RequiredObjRef = new UserRef<SceneObject>(user, RequiredSceneObjectHelper.GetTechnologyQuestSceneObject(user, CurrentQuestState));
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);

			var questState = CurrentQuestState.Get(user);

			ProgressText.Set(Localizer.Instance.Localize("forms-questInfo-technologyProgress"));

			CheckForComplition(user, questState.StateId);

			UpgradeContext.Set(CurrentQuestState);

			RequiredObj = RequiredObjRef.Get(user);
			UpgradeContext.SetRequiredObject(new UserRef<SceneObject>(user, RequiredObj));

			// Progress shows only while a technology was found and the quest is not completed.
			ShowProgress.Set(RequiredObj != null && questState.StateId != QuestStateId.Completed);

		}

		public override void CheckForComplition(UserReadContext user, QuestStateId stateId)
		{
			base.CheckForComplition(user, stateId);

			if(stateId == QuestStateId.Completed)
			{
				Completed.Set(true);
				// A missing outro text becomes empty, which also hides the description.
				DescriptionText.Set(CurrentQuest.OutroText ?? string.Empty);
				ShowDescriptionText.Set(!string.IsNullOrEmpty(DescriptionText));
			}
		}
	}
}
