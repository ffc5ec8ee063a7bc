/*
 * Extension that turns a game command into a Google Analytics event through
 * AnalyticsManager.LogEvent, using the command's category and its class name as the action.
 */
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Managers;

using Assets.Model.Base.Gameplay.Quests;
namespace Assets.Model.Common.Analytics
{
    public static class EventAnalytics
    {
        public static void LogEvent<TRequest, TResponse>(
            this AnalyticsManager manager,
            BaseGameCmd<TRequest,TResponse> cmd)
            where TRequest : GameRequest
            where TResponse : GameResponse, new()
        {
            // Commands with EventCategory.None are not reported.
            if (cmd.Category == EventCategory.None)
            {
                return;
            }

            // category: cmd category
            var category = cmd.Category.ToString();
            // action: cmd name
            var action = cmd.GetType().Name;
            // label: something helpful to get an idea
            var label = string.Empty;
            // value: one of ids
            long value = 0;

            // Only CloseQuestCmd adds detail: the label becomes a fixed placeholder and the value
            // its quest id. Every other command sends an empty label and 0.
            if (cmd is CloseQuestCmd)
            {
                var concreteCmd = (cmd as CloseQuestCmd);
                label = "<quest id>";
                value = concreteCmd.Request.Value.QuestId;
            }

            // The values are computed on the calling thread and captured; the send itself is
            // dispatched to the main thread.
            AppModel.MainThread.DispatchOrEnqueue(
                "EventAnalytics.LogEvent",
                () => manager.LogEvent(category, action, label, value));
        }
    }
}
