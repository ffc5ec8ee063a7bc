/*
 * Extension methods that pass objects to Json2 for serialization and back, either through a
 * TextBuffer or through plain strings.
 */
using System;

using Base.Common.Buffers;

namespace Assets.Serialization
{
    public static class JsonC
    {
        #region New buffer

        public static TextBuffer ToJson (this object obj)
        {
            // Each call makes a fresh empty buffer; use AppendJson to add to an existing one.
            var json = new TextBuffer(0);
            AppendJson(json, obj);
            return json;
        }

        /// <summary>
        /// pos is the buffer offset where parsing starts.
        /// </summary>
        public static T FromJson<T> (this TextBuffer json, int pos = 0)
        {
            return (T)FromJson(json, typeof(T), pos);
        }

        public static object FromJson (this TextBuffer json, Type type, int pos = 0)
        {
            return Assets.Serialization.Json2.Json2.Deserialize(json, type, pos);
        }

        #endregion

        #region Append

        /// <summary>
        /// Returns the same buffer so that appends can be chained.
        /// </summary>
        public static TextBuffer AppendJson (this TextBuffer json, object obj)
        {
            Assets.Serialization.Json2.Json2.Serialize(json, obj);
            return json;
        }

        #endregion

        #region StringBuilder

        public static string ToJsonStr (this object obj)
        {
            return Assets.Serialization.Json2.Json2.SerializeStr(obj);
        }

        /// <summary>
        /// The cast throws InvalidCastException when the deserialized object is not a T.
        /// </summary>
        public static T FromJsonStr<T> (this string json)
        {
            return (T)FromJsonStr(json, typeof(T));
        }

        public static object FromJsonStr (this string json, Type type)
        {
            return Assets.Serialization.Json2.Json2.DeserializeStr(json, type);
        }

        #endregion
    }
}
