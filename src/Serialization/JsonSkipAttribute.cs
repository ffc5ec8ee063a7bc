/*
 * A marker attribute with no settings of its own, allowed at most once on a field or property.
 */
using System;

namespace Assets.Serialization
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class JsonSkipAttribute : Attribute
    {
        public JsonSkipAttribute()
        {
        }
    }
}
