/*
 * Fills the quest-info view for achievement quests with a robbery count, a numeric status and a
 * reward-button key on top of the shared quest fields. Refresh runs the base refresh first. If the
 * quest is no longer open it steps back to the previous form. Otherwise it sorts the quest's
 * battle completion into one of three outcomes. That outcome sets StatusId and the reward button
 * key, and for completed quests it picks which outro text the description shows.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Forms.Radar;
using Assets.ViewModel.Forms.Questinfo;
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public class AchievementQuestContext : QuestBaseContext
	{
		public readonly StringProperty AvailableRobbery = new StringProperty();
		/// <summary>
		/// Receives BattleQuestResultType as an int: True is 0, False is 1 and NonBattle is 2,
		/// following the enum's declaration order.
		/// </summary>
		public readonly IntProperty StatusId = new IntProperty();
		public readonly StringProperty RewardText = new StringProperty();

		public AchievementQuestContext(UserRef<QuestState> state): base(state)
		{
			
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);
			var state = QuestStateRef.Get(user);
			if (!user.Quests.HasOpenState(state.QuestId))
			{
				AppViewModel.Forms.OpenPrevious();
				return;
			}
			
			var sotType = GetBattleQuestResultType(user, state);
			
			StatusId.Set((int)sotType);
			RewardText.SetLocalizedValue(GetRewardButtonText(GetBattleQuestResultType(user, state)));
			ProgressText.Set(Localizer.Instance.Localize("forms-questInfo-commonProgress"));
			AvailableRobbery.Set(GetAvalilableRobberyAmount(user, state));
		}

		/// <summary>
		/// Returns empty when there are no completions or the quest is completed, and also when the
		/// battle completion is missing, has no order, or has the Intelligence order. With
		/// TargetResources and InitialRobberyCount both set it shows the robberies left: an initial
		/// count of 5 with 2 done gives the label followed by 3. Otherwise it shows the user's
		/// overall robbery counter.
		/// </summary>
		private static string GetAvalilableRobberyAmount(UserReadContext user, QuestState state)
		{
			if(state.Completions == null ||  state.Completions.Count == 0 || state.StateId == QuestStateId.Completed)
				return string.Empty;

			var completionByBattle = user.Quests.GetCompletionByBattle(state);
			if(completionByBattle == null || !completionByBattle.OrderId.HasValue || completionByBattle.OrderId.Value == TroopsOrderId.Intelligence)
				return string.Empty;

			var text = Localizer.Instance.Localize("forms-quests-achievement-availableRobebry");
			var amount = completionByBattle.TargetResources != null && completionByBattle.InitialRobberyCount != null
				? (int?) completionByBattle.InitialRobberyCount - completionByBattle.RobberyCount
				: user.Units.RobberyCounter;
			return string.Format("{0} {1}", text, amount);
		}

		private static string GetRewardButtonText(BattleQuestResultType battleQuestResultType)
		{
			return battleQuestResultType == BattleQuestResultType.False ? "global-app_ok" : "forms-questInfo-claimReward";
		}
		
		/// <summary>
		/// No battle completion gives NonBattle, and a deadline still later than the user's
		/// normalized time gives True before any counter is checked. Otherwise any unmet condition
		/// gives False: resources gathered below the target (300 of 500), robberies below the
		/// initial count (1 of 3), or a minimum level set while any robbery was made. Since
		/// &amp;&amp; binds tighter than ||, each pair is tested on its own. With none of these it
		/// is True.
		/// </summary>
		private static BattleQuestResultType GetBattleQuestResultType(UserReadContext user, QuestState questState)
		{
			var completion = user.Quests.GetCompletionByBattle(questState);
			if (completion == null)
				return BattleQuestResultType.NonBattle;

			int? initialRobberyCount = completion.InitialRobberyCount;
			int robberyCount = completion.RobberyCount;
			int? minDemandedUserLevel = completion.MinDemandedUserLevel;
			double gotResurces = completion.GotResources;
			double? targetResources = completion.TargetResources;
			if (questState.TimeDeadline != null && (questState.TimeDeadline != null && questState.TimeDeadline.Value > user.Normalization.Time))
				return BattleQuestResultType.True;
			if ((targetResources != null && gotResurces < targetResources.Value) ||
				 (initialRobberyCount != null && robberyCount < initialRobberyCount.Value
				  || minDemandedUserLevel != null && robberyCount > 0))
			{
				return BattleQuestResultType.False;
			}
		
			return BattleQuestResultType.True;
		}

		private enum BattleQuestResultType
		{
			True,
			False,
			NonBattle
		}

		protected override string GetDescriptionText(UserReadContext user, QuestState state, Quest quest)
		{
			if (state.StateId != QuestStateId.Completed)
			{
                return !string.IsNullOrEmpty(quest.IntroText)?quest.IntroText:quest.Text;
			}

			// For a completed quest the outcome's text goes straight into DescriptionText, and a
			// failed battle also switches the reward button to the localized OK. The returned
			// value is OutroText, or empty, in every completed case.
			var castType = GetBattleQuestResultType(user, state);
			switch (castType)
			{
				case BattleQuestResultType.False:
					DescriptionText.Set(quest.OutroText2);
					RewardText.Set(Localizer.Instance.Localize("global-app_ok"));
					break;
				case BattleQuestResultType.True:
				case BattleQuestResultType.NonBattle:
					DescriptionText.Set(quest.OutroText ?? string.Empty);
					break;
			}

			return quest.OutroText ?? string.Empty;
		}
		
		protected override QuestsUtils.QuestTargetType? GetQuestTargetType(QuestState questState, SceneObjectType sot)
		{
			return QuestsUtils.GetQuestTarget(true, questState, sot);
		}
		
		protected override int? GetIconIndex(UserReadContext user, QuestState state, Quest quest, SceneObjectType sot)
		{
			return QuestsHelper.GetAchievementQuestTexture(state);
		}
	}
}
