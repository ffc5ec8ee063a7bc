/*
 * Turns a mission's step thresholds and current total into a progress display. It shows the total
 * as a whole number, builds a row of range markers that begins with an empty marker and then has
 * one marker per threshold, and computes a fill value with GlobalEventsHelper.
 */
using Assets.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.Model.Common.Misc;
namespace Assets.ViewModel.Base.Forms.AllianceMission
{
	using System.Collections.Generic;
	using Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Common.Misc;
	using Assets.ViewModel.Common.Misc;

	public class AllianceMissionProgressContext : SimpleContext
	{
		public readonly Collection<AllianceMissionProgressItemContext> RangeItemsList = new Collection<AllianceMissionProgressItemContext>();
		public readonly StringProperty TotalCollected = new StringProperty();
		public readonly DoubleProperty ProgressValue = new DoubleProperty();

		public void Set(List<double> values, double currentValue, int stepNumber)
		{
			// The cast truncates, so 1234.9 is shown and measured as 1234.
			int integerValue = (int) currentValue;
			this.TotalCollected.Set(integerValue);
			this.RangeItemsList.Set(this.GetCollection(values));
			// Thresholds are also truncated to long before the fill is computed.
			this.ProgressValue.Set(GlobalEventsHelper.GetRangeProgressValue(values.ConvertAll(v => (long)v), integerValue));
		}

		/// <summary>
		/// Yields Count + 1 items, and the first is a default Params that marks the start of the
		/// bar. Example: [100, 250] yields the default item, then 100 with a separator, then 250
		/// flagged as last with no separator.
		/// </summary>
		public IEnumerable<AllianceMissionProgressItemContext.Params> GetCollection(List<double> values)
		{
			var lastIndex = values.Count - 1;
			yield return new AllianceMissionProgressItemContext.Params();
			for (int index = 0; index < values.Count; index++)
			{
				yield return new AllianceMissionProgressItemContext.Params
				{
					RangeValue = values[index],
					IsLastInList = (index == lastIndex),
					ShowSeparator = index != lastIndex
				};
			}
		}
	}
}
