/*
 * Turns a sorted map of point checkpoints into one display item per checkpoint for a tournament
 * progress bar. A checkpoint at 0 is always present in the output. Each item is marked Complete
 * when the current points reach its key. It is placed First, Middle or Last by its sorted position
 * and carries the checkpoint's value as its range.
 */
using System.Collections.Generic;

using Assets.ViewModel.Base.Forms.Tournaments;

using JetBrains.Annotations;

namespace Assets.Model.Base.Common.Misc
{
    public static class TournamentProgressHelper
    {
        public static IEnumerable<TournamentProgressItemContext.Params> GetProgressItemParamsList(
            [CanBeNull] SortedList<long, double> checkpointsValues, long currentPointsValue)
        {
            if (checkpointsValues == null) return null;

            // Works on a copy so the caller's list is not changed; a 0 checkpoint the caller
            // already has is kept.
            var list = new SortedList<long, double>(checkpointsValues);
            // Adds a start checkpoint with range value 1. Example: {100:0.5, 200:1.0} becomes
            // {0:1, 100:0.5, 200:1.0}, so 150 points gives Complete, Complete, Incomplete.
            if (!list.ContainsKey(0))
                list.Add(0, 1);

            var paramsList = new List<TournamentProgressItemContext.Params>();

            var count = list.Count;
            for (int i = 0; i < count; i++)
            {
                var itemState = currentPointsValue >= list.Keys[i]
                    ? ProgressItemState.Complete
                    : ProgressItemState.Incomplete;

                var positionType = ProgressItemPositionType.Middle;

                // Index 0 takes precedence, so a list of one item is First and never Last.
                if (i == 0)
                    positionType = ProgressItemPositionType.First;
                else if (i == count - 1)
                    positionType = ProgressItemPositionType.Last;

                paramsList.Add(
                    new TournamentProgressItemContext.Params
                    {
                        RangeValue = list.Values[i],
                        State = itemState,
                        PositionType = positionType
                    }
                );
            }

            return paramsList;
        }
    }
}
