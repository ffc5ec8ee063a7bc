using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Common.Analytics
{
    public static class EventAnalytics
    {
        public static void LogEvent(this AnalyticsManager manager, IGameCmd cmd)
        {
            if (cmd.Category == EventCategory.None) return;

            string category = cmd.Category.ToString();
            string action = cmd.GetType().Name;
            string label = string.Empty;
            long value = 0;

            if (cmd is CloseQuestCmd)
            {
                var questCmd = cmd as CloseQuestCmd;
                label = "<quest id>";
                value = questCmd.Request.Value.QuestId;

            }

            AppModel.MainThread.DispatchOrEnqueue("EventAnalytics.LogEvent", () => manager.LogEvent(category, action, label, value));
        }
    }
}
