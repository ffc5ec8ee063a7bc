using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Quests
{
    /// <summary>
    /// Threshold table: values keyed by points, kept in ascending key order. Items stays null until
    /// something is added.
    /// </summary>
    public class Scale<TKey, TValue>
    {
        [Json("i")] public SortedList<TKey, TValue> Items;

        public IEnumerable<TValue> Values
        {
            get { return Items != null ? (IEnumerable<TValue>) Items.Values : new TValue[0]; }
        }

        public Scale<TKey, TValue> Add(TKey point, TValue value)
        {
            if (Items == null)
                Items = new SortedList<TKey, TValue>();
            Items[point] = value;
            return this;
        }

        /// <summary>
        /// The value of the greatest point at or below the given one, or defaultValue when none is.
        /// </summary>
        public TValue GetPrev(TKey point, TValue defaultValue = default(TValue))
        {
            var result = defaultValue;
            if (Items == null)
                return result;
            foreach (var item in Items)
            {
                if (Comparer<TKey>.Default.Compare(item.Key, point) > 0)
                    break;
                result = item.Value;
            }
            return result;
        }

        /// <summary>
        /// The value of the least point at or above the given one, or defaultValue when none is.
        /// </summary>
        public TValue GetNext(TKey point, TValue defaultValue = default(TValue))
        {
            if (Items != null)
                foreach (var item in Items)
                    if (Comparer<TKey>.Default.Compare(item.Key, point) >= 0)
                        return item.Value;
            return defaultValue;
        }

        /// <summary>
        /// Copies the table; the values themselves are shared.
        /// </summary>
        public T Clone<T>() where T : Scale<TKey, TValue>, new()
        {
            var result = new T();
            if (Items != null)
                result.Items = new SortedList<TKey, TValue>(Items);
            return result;
        }
    }

    /// <summary>
    /// Points-to-multiplier table for alliances whose member count lies within the bounds.
    /// </summary>
    public class AllianceCoeffScale : Scale<long, double>
    {
        [Json("mn")] public long AllianceMembersCountMin;
        [Json("mx")] public long AllianceMembersCountMax;
    }

    /// <summary>
    /// Rating bonuses of one user group of a tournament.
    /// </summary>
    public class TournamentUserGroup
    {
        [Json("b")] public BonusScale Bonuses;
    }

    public enum TournamentComplexity
    {
    }

    public enum TournamentLength
    {
    }
}
