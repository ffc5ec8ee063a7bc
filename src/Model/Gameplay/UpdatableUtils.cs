using System;
using System.Collections.Generic;

namespace Assets.Model.Gameplay
{
    /// <summary>
    /// Merges a fresh copy of the user's data into the one the wrappers hold, keeping the instances
    /// that stay so that references into the user's data remain valid.
    /// </summary>
    public static class UpdatableUtils
    {
        /// <summary>
        /// Marks a part of the user's data that a wrapper changes in place; only types that can be
        /// merged on a refresh are allowed.
        /// </summary>
        public static T MustBeUpdatable<T>(this T data) where T : class, IUpdatable<T>
        {
            return data;
        }

        /// <summary>
        /// Plain value: true when it changed.
        /// </summary>
        public static bool Update<T>(ref T target, T other)
        {
            if (EqualityComparer<T>.Default.Equals(target, other))
                return false;
            target = other;
            return true;
        }

        /// <summary>
        /// One object: merged into the held instance, or taken when there is none; true when the
        /// instance was replaced.
        /// </summary>
        public static bool Update<T>(UserEditContext user, ref T target, T other) where T : class, IUpdatable<T>
        {
            if (target == null || other == null)
            {
                if (ReferenceEquals(target, other))
                    return false;
                target = other;
                return true;
            }
            target.Update(user, other);
            return false;
        }

        /// <summary>
        /// List of objects: items that match one of the held items are merged into it, the others
        /// are added, and held items missing from the fresh list are removed. The list keeps the
        /// fresh order.
        /// </summary>
        public static bool Update<T>(UserEditContext user, ref List<T> target, List<T> other, Func<T, T, bool> match,
            Action<UserEditContext, T> added = null, Action<UserEditContext, T> removed = null)
            where T : class, IUpdatable<T>
        {
            return Merge(user, ref target, other, match, (u, t, o) => t.Update(u, o), added, removed);
        }

        public static bool UpdateAll<T>(UserEditContext user, ref List<T> target, List<T> other, Func<T, T, bool> match,
            Action<UserEditContext, T> added = null, Action<UserEditContext, T> removed = null)
            where T : class, IUpdatable<T>
        {
            return Merge(user, ref target, other, match, (u, t, o) => t.Update(u, o), added, removed);
        }

        /// <summary>
        /// List of plain values: replaced when its content differs.
        /// </summary>
        public static bool UpdateAll<T>(UserEditContext user, ref List<T> target, List<T> other)
        {
            return Merge(user, ref target, other, (t, o) => EqualityComparer<T>.Default.Equals(t, o), null, null, null);
        }

        /// <summary>
        /// Dictionary: values under a held key are merged with update, new keys are added and
        /// keys missing from the fresh dictionary are removed.
        /// </summary>
        public static bool Update<TKey, T>(UserEditContext user, ref Dictionary<TKey, T> target, Dictionary<TKey, T> other,
            Action<UserEditContext, T, T> update, Action<UserEditContext, T> added = null, Action<UserEditContext, T> removed = null)
        {
            return UpdateAll(user, ref target, other, (u, k, o) => { if (added != null) added(u, o); },
                (u, k, t, o) => update(u, t, o), (u, k, t) => { if (removed != null) removed(u, t); });
        }

        public static bool UpdateAll<TKey, T>(UserEditContext user, ref Dictionary<TKey, T> target, Dictionary<TKey, T> other,
            Action<UserEditContext, TKey, T> added, Action<UserEditContext, TKey, T, T> update, Action<UserEditContext, TKey, T> removed)
        {
            if (other == null)
            {
                if (target == null)
                    return false;
                target = null;
                return true;
            }
            if (target == null)
            {
                target = new Dictionary<TKey, T>(other);
                if (added != null)
                    foreach (var pair in other)
                        added(user, pair.Key, pair.Value);
                return true;
            }

            var changed = false;
            foreach (var key in new List<TKey>(target.Keys))
            {
                if (other.ContainsKey(key))
                    continue;
                var old = target[key];
                target.Remove(key);
                changed = true;
                if (removed != null)
                    removed(user, key, old);
            }
            foreach (var pair in other)
            {
                T held;
                if (target.TryGetValue(pair.Key, out held))
                {
                    if (update != null)
                        update(user, pair.Key, held, pair.Value);
                    else if (!EqualityComparer<T>.Default.Equals(held, pair.Value))
                    {
                        target[pair.Key] = pair.Value;
                        changed = true;
                    }
                    continue;
                }
                target.Add(pair.Key, pair.Value);
                changed = true;
                if (added != null)
                    added(user, pair.Key, pair.Value);
            }
            return changed;
        }

        private static bool Merge<T>(UserEditContext user, ref List<T> target, List<T> other, Func<T, T, bool> match,
            Action<UserEditContext, T, T> update, Action<UserEditContext, T> added, Action<UserEditContext, T> removed)
        {
            if (other == null)
            {
                if (target == null)
                    return false;
                var gone = target;
                target = null;
                if (removed != null)
                    foreach (var item in gone)
                        removed(user, item);
                return true;
            }
            if (target == null)
                target = new List<T>();

            var held = new List<T>(target);
            var merged = new List<T>(other.Count);
            var newItems = new List<T>();
            foreach (var item in other)
            {
                var index = held.FindIndex(t => match(t, item));
                if (index < 0)
                {
                    merged.Add(item);
                    newItems.Add(item);
                    continue;
                }
                var keep = held[index];
                held.RemoveAt(index);
                if (update != null)
                    update(user, keep, item);
                merged.Add(keep);
            }

            var changed = newItems.Count > 0 || held.Count > 0 || merged.Count != target.Count;
            for (var i = 0; !changed && i < merged.Count; i++)
                changed = !ReferenceEquals(merged[i], target[i]) && !EqualityComparer<T>.Default.Equals(merged[i], target[i]);

            target.Clear();
            target.AddRange(merged);

            if (removed != null)
                foreach (var item in held)
                    removed(user, item);
            if (added != null)
                foreach (var item in newItems)
                    added(user, item);
            return changed;
        }

        /// <summary>
        /// Content hash of a list of parts: each part's own hash.
        /// </summary>
        public static int CalcHash<T>(this IEnumerable<T> items) where T : IUpdatable<T>
        {
            return CalcHash(items, i => i == null ? 0 : i.CalcHash());
        }

        public static int CalcHash<T>(this IEnumerable<T> items, Func<T, int> hash = null)
        {
            if (items == null)
                return 0;
            var result = 17;
            foreach (var item in items)
            {
                var h = hash != null ? hash(item) : (item == null ? 0 : item.GetHashCode());
                result = unchecked(result * 397 ^ h);
            }
            return result;
        }
    }
}
