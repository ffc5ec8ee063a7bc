/*
 * Keeps, per thread, nested scopes that may each add SerializationConstraints listing keys and
 * tags to ignore. Acquire opens a scope and returns a token whose Dispose calls Release. Queries
 * see only constraints active at the current nesting level. The state is thread-static, so Acquire
 * and its Dispose must run on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization.Json2.Utils;

namespace Assets.Serialization.Json2.Utils
{
    internal class ConstrainedSerializationContext
    {
        private int _acquireCount;

        /// <summary>
        /// Starts at 1, so the first Acquire runs at level 2; Acquire raises it and Release lowers
        /// it.
        /// </summary>
        private int _level = 1;

        private readonly List<Holder> _constraints = new List<Holder>();

        [ThreadStatic]
        private static ConstrainedSerializationContext _current;

        public static IDisposable Acquire(SerializationConstraints constraints)
        {
            if (_current == null)
            {
                _current = new ConstrainedSerializationContext();
            }
            _current._acquireCount++;
            _current._level++;

            if (constraints != null)
            {
                _current._constraints.Add(new Holder(_current._level, constraints));
            }

            return new ContextToken(_current._acquireCount);
        }

        public static void Release()
        {
            AssertInitialized();

            // Releasing the last scope drops the context, so the next Acquire starts again at
            // level 1 with no constraints.
            if (--_current._acquireCount <= 0)
            {
                _current = null;
            }
            else
            {
                _current._level--;
                // Drops constraints added by the scope just closed.
                _current._constraints.RemoveAll(holder => holder.InitialLevel > _current._level);
            }
        }

        public static bool IsAnythingSkipped()
        {
            return _current != null && _current._constraints.Any(key => key.IsActive(_current._level));
        }

        public static SerializationConstraints GetCurrentConstraints(Type type)
        {
            AssertInitialized();

            // Keys and tags of all active constraints are merged and deduplicated
            // case-sensitively; the result has IgnoreDepth 0 and null for empty lists.
            var activeConstraints = GetActiveConstraints().ToList();
            var ignoreKeys = new List<string>();
            var ignoreTags = new List<string>();

            foreach (var constraintInfo in activeConstraints)
            {
                if (constraintInfo.Constraints.IgnoreKeys != null) ignoreKeys.AddRange(constraintInfo.Constraints.IgnoreKeys);
                if (constraintInfo.Constraints.IgnoreTags != null) ignoreTags.AddRange(constraintInfo.Constraints.IgnoreTags);
            }

            var ignoredKeysArray = ignoreKeys.Distinct().ToArray();
            var ignoredTagsArray = ignoreTags.Distinct().ToArray();

            return new SerializationConstraints(type, ignoredKeysArray, ignoredTagsArray);
        }

        public static bool IsKeySkipped(string key)
        {
            // Keys match exactly, case-sensitively.
            return _current != null && GetSkippedKeys().Any(s => s == key);
        }

        public static bool IsTagsSkipped(string[] tags)
        {
            return _current != null && GetSkippedTags().Any(s => tags.Any(t => t == s));
        }

        private static void AssertInitialized()
        {
            if (_current == null)
            {
                throw new InvalidOperationException("WritedBuildContext is not acquired");
            }
        }

        private static IEnumerable<Holder> GetActiveConstraints()
        {
            return _current._constraints.Where(holder => holder.IsActive(_current._level));
        }

        private static IEnumerable<string> GetSkippedKeys()
        {
            return
                GetActiveConstraints().SelectMany(holder => holder.Constraints.IgnoreKeys ?? Enumerable.Empty<string>()).
                    Distinct();
        }

        private static IEnumerable<string> GetSkippedTags()
        {
            return
                GetActiveConstraints().SelectMany(holder => holder.Constraints.IgnoreTags ?? Enumerable.Empty<string>()).
                    Distinct();
        }

        private class ContextToken : IDisposable
        {
            public ContextToken(int acquireCount)
            {

            }

            /// <summary>
            /// The token does not record its scope: each Dispose releases the innermost one, so
            /// tokens must be disposed once each, in reverse order.
            /// </summary>
            public void Dispose()
            {
                Release();
                GC.SuppressFinalize(this);
            }
        }

        private class Holder
        {
            public readonly int InitialLevel;
            public readonly SerializationConstraints Constraints;

            public Holder(int initialLevel, SerializationConstraints constraints)
            {
                InitialLevel = initialLevel;
                Constraints = constraints;
            }

            public bool IsActive(int currentLevel)
            {
                // Added at level 2 with IgnoreDepth 2, a constraint is active at levels 2 and 3
                // but not 4; IgnoreDepth 0 or less never activates.
                var level = currentLevel - InitialLevel;
                return 0 <= level && level < Constraints.IgnoreDepth;
            }
        }
    }

}
