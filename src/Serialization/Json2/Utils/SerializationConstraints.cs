/*
 * Describes which keys and tags to leave out for a type, and over how many nesting levels. Both
 * constructors sort the lists, so the same names in another order compare equal. Equality and hash
 * code use the type and both lists but not IgnoreDepth.
 */
using System;
using System.Linq;

namespace Assets.Serialization.Json2.Utils
{
    internal class SerializationConstraints
    {
        public readonly Type Type;
        public readonly string[] IgnoreKeys;
        public readonly string[] IgnoreTags;
        public readonly int IgnoreDepth;

        public SerializationConstraints(Type type, string ignoreKeys, string ignoreTags, int ignoreDepth)
        {
            Type = type;
            // Example: " b, a ,,c" becomes ["a","b","c"]; text with no names, such as ",", gives
            // an empty array, not null.
            IgnoreKeys = ignoreKeys == null ? null : ignoreKeys.Split(',').Select(s => s.Trim()).Where(s => s != string.Empty).ToArray();
            IgnoreTags = ignoreTags == null ? null : ignoreTags.Split(',').Select(s => s.Trim()).Where(s => s != string.Empty).ToArray();

            if (IgnoreKeys != null) Array.Sort(IgnoreKeys);
            if (IgnoreTags != null) Array.Sort(IgnoreTags);
            
            IgnoreDepth = ignoreDepth;
        }

        public SerializationConstraints(Type type, string[] ignoredKeys, string[] ignoredTags)
        {
            Type = type;
            // Unlike the string constructor, this one stores an empty list as null; copying leaves
            // the caller's array unsorted.
            IgnoreKeys = ignoredKeys == null || ignoredKeys.Length == 0 ? null : ignoredKeys.ToArray();

            IgnoreTags = ignoredTags == null || ignoredTags.Length == 0 ? null : ignoredTags.ToArray();

            if (IgnoreKeys != null) Array.Sort(IgnoreKeys);
            if (IgnoreTags != null) Array.Sort(IgnoreTags);
        }

        public bool Equals(SerializationConstraints other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(other.Type, Type) && ArraysAreEqual(other.IgnoreKeys, IgnoreKeys) && ArraysAreEqual(other.IgnoreTags, IgnoreTags);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type match is required, so a derived instance is never equal.
            if (obj.GetType() != typeof(SerializationConstraints))
            {
                return false;
            }
            return Equals((SerializationConstraints)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = Type != null ? Type.GetHashCode() : 0;
                result = (result * 397) ^ (IgnoreKeys != null ? IgnoreKeys.Aggregate(0, (r, s) => (r * 397) ^ s.GetHashCode()) : 0);
                result = (result * 397) ^ (IgnoreTags != null ? IgnoreTags.Aggregate(0, (r, s) => (r * 397) ^ s.GetHashCode()) : 0);
                return result;
            }
        }

        private static bool ArraysAreEqual(string[] left, string[] right)
        {
            var differentNulls = (left == null) ^ (right == null);
            var sameRef = ReferenceEquals(left, right);
            // Both null or the same array gives true; exactly one null gives false, so null and an
            // empty array differ.
            if (differentNulls || sameRef) return sameRef && !differentNulls;

            if (left.Length != right.Length) return false;

            // Elements are compared pairwise in stored order, ignoring case.
            for (var i = 0; i < left.Length; ++i) if (StringComparer.OrdinalIgnoreCase.Compare(left[i], right[i]) != 0) return false;

            return true;
        }
    }

}
