/*
 * Turns a mission's step thresholds and current progress into segmented progress-bar data: the
 * collected total as text, a fill value from GlobalEventsHelper, and a list of marks produced by
 * GetCollection.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionProgressContext : SimpleContext
    {
        public readonly StringProperty TotalCollected = new StringProperty();
        public readonly DoubleProperty ProgressValue = new DoubleProperty();
        public readonly Collection<AllianceMissionProgressItemContext> RangeItemsList = new Collection<AllianceMissionProgressItemContext>();

        public void Set(List<double> values, double currentValue, int stepNumber)
        {
            // Progress is truncated toward zero before it is displayed and before the fill is
            // computed, e.g. 1234.9 shows as 1234.
            var totalValue = (int) currentValue;
            TotalCollected.Set(totalValue);
            RangeItemsList.Set(GetCollection(values));
            ProgressValue.Set(GlobalEventsHelper.GetRangeProgressValue(values, totalValue));
        }

        public System.Collections.Generic.IEnumerable<AllianceMissionProgressItemContext.Params> GetCollection(List<double> values)
        {
            // Lazily yields a leading zero mark, then one mark per threshold. For example,
            // thresholds 100, 250, 500 give marks 0, 100, 250, 500: 100 and 250 show separators,
            // and only 500 is flagged last. An empty list gives only the zero mark, because
            // lastIndex is -1 and the loop never runs.
            int lastIndex = values.Count - 1;
            yield return new AllianceMissionProgressItemContext.Params {RangeValue = 0, IsLastInList = false, ShowSeparator = false};

            for (int i = 0; i < values.Count; i++)
                yield return new AllianceMissionProgressItemContext.Params {RangeValue = values[i], IsLastInList = i == lastIndex, ShowSeparator = i != lastIndex};
        }
    }
}
