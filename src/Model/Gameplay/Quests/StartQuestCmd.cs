using Assets.Model.Common.Analytics;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests
{
	/// <summary>
	/// Starts a quest; for a daily quest it also schedules a local notification when the first
	/// completion's duration ends.
	/// </summary>
	public class StartQuestCmd : UserEditCmd<StartQuestCmd.Input, Void>
	{
		public StartQuestCmd(int questId)
		{
			EventCategory = EventCategory.Quests;

			Init("StartQuest", new Input { QuestId = questId });

            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                Data.QuestState questState = user.Quests.GetStateById(questId);

                // Only the first completion is checked for daily data.
                if (questState.Completions != null && questState.Completions.Count > 0 && questState.Completions[0].Daily != null)
                {
                    System.TimeSpan timeForLocalNotification = System.TimeSpan.FromMinutes(questState.Completions[0].Daily.DurationMinutes);
                    AppModel.LocalNotifications.ScheduleDailyQuest(questState.QuestId, user.Normalization.Time.Add(timeForLocalNotification));
                }
            }
		}

		public class Input
		{
			[Json("i")]
			public int QuestId;
		}
	}
}
