/*
 * Shows the progress of a stats-based achievement as a bar value and a "current/required" text.
 * Set stores a reference to the quest state and clears the time left. Refresh hides progress for
 * completed quests and otherwise reads the user's stat for the first completion entry.
 * SetFullProgress drops the reference and shows a full bar. Subscribe ties refreshes to state
 * changes of this quest when it has completions.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
	public class StatueAchievementProgressContext : RefreshableContext
	{
		private UserRef<QuestState> _achievementRef;

		public readonly StringProperty ProgressText = new StringProperty();

		public readonly FloatProperty ProgressValue = new FloatProperty();

		public readonly FloatProperty ProgressTimeLeft = new FloatProperty();

		public readonly BoolProperty ProgressVisibility = new BoolProperty();

		public void Set(UserReadContext user, QuestState questState)
		{
			_achievementRef = new UserRef<QuestState>(user, questState);
			ProgressTimeLeft.Set(0f);
		}

		public void SetFullProgress(double value)
		{
			// Clearing the reference makes Refresh return early, so it cannot overwrite the full
			// display. Example: value 5 shows "5/5".
			_achievementRef.Reset();
			ProgressValue.Set(1f);
			ProgressText.Set(string.Format("{0}/{1}", value, value));
			ProgressVisibility.Set(true);
		}

		protected override void Subscribe(UserReadContext user)
		{
			QuestState questState = _achievementRef.Get(user);
			if (questState == null || questState.Completions == null)
			{
				return;
			}
			Subscriber.Enable(user.Quests.QuestStateChanged, questState);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_achievementRef.IsNull)
			{
				return;
			}
			QuestState questState = _achievementRef.Get(user);
			bool isCompleted = questState.StateId == QuestStateId.Completed;
			ProgressVisibility.Set(!isCompleted);
			if (isCompleted)
			{
				return;
			}
			UpdateProgress(user);
		}

		private void UpdateProgress(UserReadContext user)
		{
			QuestState questState = _achievementRef.Get(user);
			// Only the first completion entry is used, and only when it is stat-based.
			if (questState.Completions == null || questState.Completions[0].ByStats == null)
			{
				return;
			}
			QuestCompletionByStats byStats = questState.Completions[0].ByStats;
			int currentValue = (int)user.Stats.GetValue(byStats.StatsTypeId);
			// The stat is capped at the required value. Example: 12 of 10 becomes 10, shown as
			// "10/10".
			currentValue = ((currentValue <= byStats.ValueRequired) ? currentValue : ((int)byStats.ValueRequired));
			ProgressValue.Set((float)(currentValue / byStats.ValueRequired));
			ProgressText.Set(string.Format("{0}/{1}", currentValue, byStats.ValueRequired));
		}
	}
}
