/*
 * Holds troop counts by type id and does the arithmetic on them: adding, checked and clamped
 * removal, scaling, comparison and hashing. Adding and both removals go through AddTroops(int,
 * long), which drops a type whose count reaches zero; ScaleTroops drops its zeros itself.
 * CountByType may be null, and each member handles that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Troops
{
    /// <summary>
    /// Troop counts keyed by troop type id. Types whose count drops to zero are removed, so an
    /// empty dictionary means no troops.
    /// </summary>
    public class Troops
    {
        [Json("c")]
        public Dictionary<int, long> CountByType;

        public Troops()
        {
            CountByType = new Dictionary<int, long>();
        }

        public Troops(Troops other) : this()
        {
            if (other != null)
                AddTroops(other);
        }

        public Troops(int typeId, long count) : this()
        {
            AddTroops(typeId, count);
        }

        public bool IsEmpty
        {
            // Zero entries can still be present when CountByType is set from outside, so all-zero
            // counts as empty too.
            get { return CountByType == null || CountByType.Values.All(c => c == 0); }
        }

        public long Get(TroopsTypeId type)
        {
            long count;
            return CountByType != null && CountByType.TryGetValue((int) type, out count) ? count : 0;
        }

        /// <summary>
        /// The number of troops of every type together.
        /// </summary>
        public long Capacity()
        {
            return CountByType == null ? 0 : CountByType.Values.Sum();
        }

        public static Troops AddTroops(Troops first, Troops second)
        {
            // Both inputs stay unchanged; a null first or second just yields a copy of the other.
            var sum = new Troops(first);
            sum.AddTroops(second);
            return sum;
        }

        public void AddTroops(Troops other)
        {
            if (other == null || other.CountByType == null)
                return;
            // The copy lets a Troops add itself without changing the dictionary it enumerates;
            // e.g. t.AddTroops(t) doubles each count.
            foreach (var pair in other.CountByType.ToList())
                AddTroops(pair.Key, pair.Value);
        }

        public void AddTroops(int typeId, long count)
        {
            if (CountByType == null)
                CountByType = new Dictionary<int, long>();
            long held;
            CountByType.TryGetValue(typeId, out held);
            // A negative count is how removal works: held 5 with count -5 gives 0 and the key is
            // removed; held 2 with count -5 stores -3.
            held += count;
            if (held == 0)
                CountByType.Remove(typeId);
            else
                CountByType[typeId] = held;
        }

        /// <summary>
        /// Throws when fewer troops of a type are held than are removed; nothing is removed then.
        /// </summary>
        public void RemoveTroops(Troops other)
        {
            if (other == null || other.CountByType == null)
                return;
            // Every type is checked before any change, so a shortfall throws with this Troops
            // untouched; e.g. holding {1:5} and removing {1:3, 2:1} throws for type 2.
            foreach (var pair in other.CountByType)
            {
                long held = 0;
                if (CountByType != null)
                    CountByType.TryGetValue(pair.Key, out held);
                if (held < pair.Value)
                    throw new InvalidOperationException(string.Format("Not enough troops of type {0}: {1} < {2}", pair.Key, held, pair.Value));
            }
            foreach (var pair in other.CountByType.ToList())
                AddTroops(pair.Key, -pair.Value);
        }

        /// <summary>
        /// Removes what is held at most, so no count goes below zero.
        /// </summary>
        public void RemoveTroopsSafe(Troops other)
        {
            if (other == null || other.CountByType == null || CountByType == null)
                return;
            foreach (var pair in other.CountByType.ToList())
            {
                long held;
                // Types not held are skipped; e.g. holding {1:3} and removing {1:5, 2:2} removes 3
                // of type 1 and leaves the dictionary empty.
                if (CountByType.TryGetValue(pair.Key, out held))
                    AddTroops(pair.Key, -Math.Min(held, pair.Value));
            }
        }

        /// <summary>
        /// Multiplies every count by coef, rounding down.
        /// </summary>
        public void ScaleTroops(double coef)
        {
            if (CountByType == null)
                return;
            foreach (var pair in CountByType.ToList())
                CountByType[pair.Key] = (long) (pair.Value * coef);
            // Counts scaled down to 0 are dropped afterwards, so no zero entry stays; e.g. 1 * 0.5
            // truncates to 0 and its type is removed.
            foreach (var key in CountByType.Where(p => p.Value == 0).Select(p => p.Key).ToList())
                CountByType.Remove(key);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Troops;
            if (other == null)
                return false;
            var mine = CountByType ?? new Dictionary<int, long>();
            var theirs = other.CountByType ?? new Dictionary<int, long>();
            // Entries with count 0 are skipped on both sides, so {1:2, 3:0} equals {1:2}.
            return mine.Where(p => p.Value != 0).All(p => { long c; return theirs.TryGetValue(p.Key, out c) && c == p.Value; })
                   && theirs.Where(p => p.Value != 0).All(p => mine.ContainsKey(p.Key));
        }

        public override int GetHashCode()
        {
            if (CountByType == null)
                return 0;
            // XOR of per-entry hashes makes the result independent of dictionary order; zero
            // entries are skipped as Equals skips them.
            return CountByType.Where(p => p.Value != 0).Aggregate(0, (h, p) => h ^ (p.Key * 397 ^ p.Value.GetHashCode()));
        }
    }
}
