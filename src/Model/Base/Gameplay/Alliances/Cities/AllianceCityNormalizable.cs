/*
 * Produces normalization events that walk the user's alliance city technology history one entry at
 * a time. GetNextEvent returns the earliest unprocessed entry dated no later than the given time.
 * That event stores the entry's date as processed, which moves the next call on to the following
 * entry.
 */
using System;
using System.Linq;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Alliances.Cities
{
    public class AllianceCityNormalizable : INormalizable
    {
        public static readonly AllianceCityNormalizable Instance = new AllianceCityNormalizable();

        public INEvent GetNextEvent(UserEditContext user, System.DateTime time)
        {
            if (!AppModel.Settings.Features.AllianceCitiesEnabled)
                return null;

            var history = user.Alliance.City.Technology.LevelsHistory;
            if (history == null || history.Count == 0)
                return null;


            // check if last history date is not later than processed date
            var processedDate = user.Alliance.City.Technology.LastHistoryProcessedDate;
            // Assumes the history is ordered by date: if the last entry is not after the processed
            // date, every entry has been handled.
            if (processedDate != null && (processedDate != null && history.Last().Date <= processedDate.Value))
                return null;

            // Example: processed at 10:00, entries at 9:00, 11:00 and 12:00, time 11:30 picks
            // 11:00. The next call, with processed at 11:00, finds 12:00 later than the time and
            // returns null.
            var historyItem = history
                .FirstOrDefault(i => (processedDate == null || (processedDate != null && i.Date > processedDate.Value)) && i.Date <= time);

            if (historyItem == null)
                return null;

            var eventTime = historyItem.Date;
            return NormalizationWrapperUtility.Normalize(user, eventTime, (u, et, ne) =>
            {
                u.Alliance.City.Technology.LastHistoryProcessedDate = eventTime;
            });
        }
    }
}
