/*
 * Serialization wraps a writer around either a TextBuffer or a StringBuilder and returns or fills
 * it. Deserialization first parses JSON into an untyped value with a reader. It then converts that
 * value to the requested type through the handler TypeUtils returns for that type. Json2Exception
 * is the error raised from inside the serializer, for example when object nesting goes past the
 * depth limit.
 */
using System;
using System.Text;
using Assets.Serialization.Json2.Readers;
using Assets.Serialization.Json2.Utils;
using Assets.Serialization.Json2.Writers;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Base.Common.Buffers;

namespace Assets.Serialization.Json2
{
    public static class Json2
    {
        public static TextBuffer Serialize(object obj)
        {
            return new Json2WriterT().Serialize(obj);
        }

        /// <summary>
        /// Writes into the caller's buffer instead of allocating a new one.
        /// </summary>
        public static void Serialize(TextBuffer buf, object obj)
        {
            new Json2WriterT(buf).Serialize(obj);
        }

        public static string SerializeStr(object obj)
        {
            // The StringBuilder filled by the writer is turned into a string only at this point.
            return new Json2WriterStrT().Serialize(obj).ToString();
        }

        public static TextBuffer SerializeT(object obj)
        {
            return new Json2WriterT().Serialize(obj);
        }

        public static void SerializeT(TextBuffer buf, object obj)
        {
            new Json2WriterT(buf).Serialize(obj);
        }

        public static StringBuilder SerializeStrT(object obj)
        {
            return new Json2WriterStrT().Serialize(obj);
        }

        /// <summary>
        /// pos is the index in json where parsing starts. The final cast throws
        /// InvalidCastException if the converted value is not a T.
        /// </summary>
        public static T Deserialize<T>(TextBuffer json, int pos = 0)
        {
            return (T) Deserialize(json, typeof (T), pos);
        }

        public static object Deserialize(TextBuffer json, Type type, int pos = 0)
        {
            // Parses into an untyped value before any target type is involved. Cast then uses the
            // handler for type to build the result.
            var obj = new JsonReader(json, pos).Parse();
            var handler = TypeUtils.GetTypeHandler(type);
            var res = TypeUtils.Cast(handler, obj);
            return res;
        }

        public static T DeserializeStr<T>(string json)
        {
            return (T) DeserializeStr(json, typeof (T));
        }

        public static object DeserializeStr(string json, Type type)
        {
            var obj = new JsonReaderStr(json).Parse();
            var handler = TypeUtils.GetTypeHandler(type);
            var res = TypeUtils.Cast(handler, obj);
            return res;
        }

        public static T DeserializeT<T>(TextBuffer json, int pos = 0)
        {
            // Goes through Deserialize, so parsing here uses JsonReader rather than JsonReaderT.
            return (T)Deserialize(json, typeof(T), pos);
        }

        public static object DeserializeT(TextBuffer json, Type type, int pos = 0)
        {
            var obj = new JsonReaderT(json, pos).Parse();
            var handler = TypeUtils.GetTypeHandler(type);
            var res = TypeUtils.Cast(handler, obj);
            return res;
        }

        public static T DeserializeStrT<T>(string json)
        {
            return (T)DeserializeStrT(json, typeof(T));
        }

        public static object DeserializeStrT(string json, Type type)
        {
            var obj = new JsonReaderStrT(json).Parse();
            var handler = TypeUtils.GetTypeHandler(type);
            var res = TypeUtils.Cast(handler, obj);
            return res;
        }

        
    }

    /// <summary>
    /// ObjectContract.Write throws this when nesting passes MaxDepth; message and inner both
    /// default to null.
    /// </summary>
    public class Json2Exception : SerializationException
    {
        public Json2Exception(string message = null, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
