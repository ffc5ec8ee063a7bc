/*
 * Fills the quest-info view for dynamic-mine quests with a collected-progress label and the
 * completion's action type. It also adds the user's level-change event to the base subscriptions.
 * It hides the icon and takes its bonuses from the dynamic-mine quest bonuses, converted to trophy
 * parameters.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public class DynamicMineQuestContext : QuestBaseContext
	{
		public readonly IntProperty ActionTypeId = new IntProperty();
		public DynamicMineQuestContext(UserRef<QuestState> state): base(state)
		{
		}
		

		protected override void Refresh(UserReadContext user)
		{
			// Both early returns also skip base.Refresh, so with no state or no dynamic-mine
			// completion nothing on the form is updated.
			if (QuestStateRef.IsNull)
				return;

			var state = QuestStateRef.Get(user);
			var completion = user.Quests.GetCompletionByDynamicMine(state);
			if (completion == null)
				return;
			
			base.Refresh(user);
			
			ProgressText.Set(Localizer.Instance.Localize("forms-commandCenter-dynamicMine-collected"));
			ActionTypeId.Set((int)completion.ActionType);
		}

		protected override void Subscribe(UserReadContext user)
		{
			base.Subscribe(user);
			// Adds the user's level-change event to the subscriptions registered by the base.
			Subscriber.Enable(user.Experience.OnLevelChanged);
		}
		
		protected override int? GetIconIndex(UserReadContext user, QuestState state, Quest quest, SceneObjectType sot)
		{
			return null;
		}
		
		protected override List<Trophies.Parameters> GetQuestBonuses(UserReadContext user, QuestState questState, Quest quest)
		{
			return TrophiesHelper.GetTrophyItemContexts(user, QuestsHelper.GetDynamicMineQuestBonuses(user, questState));
		}
	}
}
