/*
 * Handles quest info for technology quests. Refresh runs the base refresh and then sets the
 * progress label from the forms-questInfo-technologyProgress key. The required object type comes
 * from the quest's technology completion, and the required scene object is resolved by
 * RequiredSceneObjectHelper.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public class TechnologyQuestContext : QuestBaseContext
	{
		public TechnologyQuestContext(UserRef<QuestState> state) : base(state)
		{
		}

		protected override void Refresh(UserReadContext user)
		{
			// The label is set after the base refresh, so within this call the base cannot
			// overwrite it.
			base.Refresh(user);
			ProgressText.Set(Localizer.Instance.Localize("forms-questInfo-technologyProgress"));
		}

		protected override SceneObjectType GetRequiredSceneObjectType(UserReadContext user, QuestState questState)
		{
			var completion = user.Quests.GetCompletionByTechnology(questState);

			// A quest without a technology completion has no required type and yields null.
			if (completion == null)
				return null;

			return StaticData.GetObjectType(completion.SotId);
		}

		protected override SceneObject GetRequiredSceneObject(UserReadContext user, QuestState questState)
		{
			return RequiredSceneObjectHelper.GetTechnologyQuestSceneObject(user, new UserRef<QuestState>(user, questState));
		}
	}
}
