/*
 * Marks a field or property with JSON settings: a property name override, tags, skip keys and skip
 * tags as strings, and a skip depth. Both constructors set the skip depth to int.MaxValue.
 */
using System;

namespace Assets.Serialization
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class JsonAttribute : Attribute
    {
        public JsonAttribute() { SkipDepth = int.MaxValue; }

        // may be useful for json serialization:
        public JsonAttribute(String propertyName) { PropertyName = propertyName; SkipDepth = int.MaxValue; }

        public String PropertyName { get; set; }

        public String Tags { get; set; }

        public string SkipKeys { get; set; }

        public string SkipTags { get; set; }

        public int SkipDepth { get; set; }
    }
}
