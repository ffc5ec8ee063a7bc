/*
 * Text helpers for quest views: joins a quest's step lines and turns a completed-quest count into
 * a counter style and label.
 */
namespace Assets.ViewModel.Forms.Questinfo
{
    using System;
    using System.Globalization;
    using System.Linq;

    using Assets.Model.Common.Localization;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Quests;
    using Assets.Model.Gameplay.Quests.Data;

    public static class QuestsHelper
    {

        /// <summary>
        /// Concatenates the non-empty steps in order. With addNewLine, each step, including the
        /// last, is followed by Environment.NewLine. Null or empty TextSteps gives an empty string.
        /// </summary>
        public static string GetQuestSteps(Quest quest, bool addNewLine)
        {
            var res = string.Empty;
            if (quest.TextSteps == null || quest.TextSteps.Length == 0)
            {
                return res;
            }

            foreach (string step in quest.TextSteps.Where(t => !string.IsNullOrEmpty((string)t)))
            {
                res += addNewLine ? step + Environment.NewLine : step;
            }

            return res;
        }

        public static QuestsCounterType GetQuestCounterType(UserReadContext user, int completedAmount)
        {
            // Zero gives NoCompleted; any other value, including a negative one, gives Completed.
            return completedAmount == 0
                       ? QuestsCounterType.NoCompleted
                       : QuestsCounterType.Completed;
        }

        public static string GetQuestCounterText(int completedAmount)
        {
            // For example, 3 gives "3", while 0 or a negative count gives "!".
            return completedAmount > 0 ? completedAmount.ToString(CultureInfo.InvariantCulture) : "!";
        }

        public enum QuestsCounterType
        {
            NoCompleted,
            Completed,
        }
    }
}
