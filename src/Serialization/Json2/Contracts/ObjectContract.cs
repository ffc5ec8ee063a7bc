using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Serialization.Json2.Utils;
using Assets.Serialization.Json2.Writers;
using M = System.Reflection.MethodInfo;
using P = System.Reflection.PropertyInfo;
using Type = System.Type;
using Base.Common.Buffers;
using System.Linq.Expressions;
#if UNITY_EDITOR
using UnityEngine;
#endif

using FakeBase = System.Object;

namespace Assets.Serialization.Json2.Contracts
{
    public static class ObjectContract
    {
        public const int MaxDepth = 10;

        public static void Write(Json2Writer w, object obj)
        {
            w.Depth++;
            if (w.Depth > MaxDepth)
                throw new Json2Exception(message: "JSON serializer encountered maximum object depth of " + MaxDepth);
            w.Json.Append('{');

            var type = obj.GetType();
            var isFirst = true;

            var getters = TypeUtils.GetGetters(type);
            foreach (var getter in getters)
            {
                string   name = getter.Name;
                object value = getter.Get(obj);
                if ((value == null || value is DBNull) && !w.SerializeNulls)
                    continue;

                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    w.Json.Append(',');
                }

                if (value == null || value is DBNull)
                {
                    if (w.SerializeNulls == false)
                        return;
                }
                StringContract.WriteFast(w.Json, name);
                w.Json.Append(':');
                w.Write(value);
            }

            w.Depth--;
            w.Json.Append('}');
        }

        public static GenericParser MakeObjectParser(Type type)
        {
            var setters = TypeUtils.GetSetters(type);
            var ctor = TypeUtils.GetCreator(type);
            return (object data) =>
                {
                    var kvs = (List<KeyValuePair<string, object>>) data;
                    var obj = ctor();
                    for (var i = 0; i < kvs.Count; i++)
                    {
                        var kv = kvs[i];
                        var key = kv.Key;
                        Setter s;
                        if (!setters.TryGetValue(key, out s))
                            continue;
                        var sourceValue = kv.Value;
                        var destValue = TypeUtils.Cast(s.Handler, sourceValue);
                        s.Set(obj, destValue);
                    }
                    return obj;
                };
        }

        internal static object  MakeWriter(Type type)
        {
            return MakeWriterImpl(type);
        }



        private static Action<TextBuffer, object> MakeWriterImpl(Type type)
        {
            if (!type.IsClass) //For structs solutions with reflection will work faster.
                throw new Exception("should be class");


            var getters = TypeUtils.GetGetters(type);
            var writers = getters.Select(x =>
            {
                return MakeGetterWriter(type, x);
            }).ToArray();
            return (json, obj) =>
                   {
                       json.Append('{');
                       var comma = false;
                       var k = writers.Length;
                       for (int i = 0; i < k; i++)
                       {
                           var writer = writers[i];
                           comma = writer(json, obj, comma);
                       }
                       json.Append('}');
                   };
        }

        private static Func<TextBuffer, object, bool, bool>  MakeGetterWriter(Type type, Getter getter)
        {
            var getterType = getter.Type;
            var nullableType = Nullable.GetUnderlyingType(getterType);
            if (nullableType != null)
            {
                return MakeGetterWriterImpl_Nullable(type, getter);
            }
            if (getterType.IsClass || getterType.IsInterface)
            {
                return MakeGetterWriterImpl_Class(type, getter);
            }
            return MakeGetterWriterImpl_Struct(type, getter);

        }

        private static Func<TextBuffer, object, bool, bool> MakeGetterWriterImpl_Nullable(Type type, Getter getter)
        {
            //Nullable values will be checked as usual objects or structs.
            //Object check and struct's writer will guarantee that result of get will be not null.
            var underlyingType = Nullable.GetUnderlyingType(getter.Type);
            if (!underlyingType.IsValueType)
                throw new Exception("should be value type");
            using (ConstrainedSerializationContext.Acquire(getter.SerializationConstraints))
            {
                var rawWriter = Json2WriterT.GetRawWriter(underlyingType);
                var get = (Func<object, object>) getter.GetT;
                var prefix = "\"" + getter.Name + "\":";
                var prefixWithComma = ",\"" + getter.Name + "\":";
                return (json, obj, comma) =>
                       {
                           var value = get(obj);
                           if (value == null)
                               return comma; //return comma for indicating that values were written.
                           json.Append(comma ? prefixWithComma : prefix);
                           rawWriter(json, value);
                           return true; //return true comma for indicating that values were written.
                       };
            }
        }

        private static Func<TextBuffer, object, bool, bool> MakeGetterWriterImpl_Class(Type type, Getter getter)
        {
            if (!type.IsClass)
                throw new Exception("Should be class");
            using (ConstrainedSerializationContext.Acquire(getter.SerializationConstraints))
            {
                var rawWriter = Json2WriterT.GetRawWriter(getter.Type);
                var get = (Func<object, object>) getter.GetT;
                var prefix = "\"" + getter.Name + "\":";
                var prefixWithComma = ",\"" + getter.Name + "\":";
                return (json, obj, comma) =>
                    {
                        var value = get(obj);
                        if (value == null)
                            return comma; //return comma for indicating that values were written.
                        json.Append(comma ? prefixWithComma : prefix);
                        rawWriter(json, value);
                        return true; //return true comma for indicating that values were written.
                    };
            }
        }

        private static Func<TextBuffer, object, bool, bool> MakeGetterWriterImpl_Struct(Type type, Getter getter)
        {
            //for Struct we don't need to check type for null.
            //we need to check only fields that are class or nullables.
            if (!getter.Type.IsValueType)
                throw new Exception("should be value type");
            using (ConstrainedSerializationContext.Acquire(getter.SerializationConstraints))
            {
                var rawWriter = Json2WriterT.GetRawWriter(getter.Type);
                var get = (Func<object, object>) getter.GetT;
                var prefix = "\"" + getter.Name + "\":";
                var prefixWithComma = ",\"" + getter.Name + "\":";
                return (json, obj, comma) =>
                    {
                        json.Append(comma ? prefixWithComma : prefix);
                        rawWriter(json, get(obj));
                        return true; //return true comma for indicating that values were written.
                    };
            }
        }





        public static Action<StringBuilder, object> MakeWriterStr(Type type)
        {
            return MakeWriterStrImpl(type);
        }

        private static Action<StringBuilder, object> MakeWriterStrImpl(Type type)
        {
            if (!type.IsClass) //For structs solutions with reflection will work faster.
                throw new Exception("should be class");

            var getters = TypeUtils.GetGetters(type);
            var writers = getters.Select(x =>
            {
                return MakeGetterWriterStr(type, x);
            }).ToArray();
            return (json, obj) =>
                   {
                       json.Append('{');
                       var comma = false;
                       var k = writers.Length;
                       for (int i = 0; i < k; i++)
                       {
                           var writer = writers[i];
                           comma = writer(json, obj, comma);
                       }
                       json.Append('}');
                   };
        }

        private static Func<StringBuilder, object, bool, bool> MakeGetterWriterStr(Type type, Getter getter)
        {
            var getterType = getter.Type;
            var nullableType = Nullable.GetUnderlyingType(getterType);
            if (nullableType != null)
            {
                return MakeGetterWriterStrImpl_Nullable(type, nullableType, getter);
            }
            if (getterType.IsClass || getterType.IsInterface)
            {
                return MakeGetterWriterStrImpl_Class(type, getterType, getter);
            }
            return MakeGetterWriterStrImpl_Struct(type, getterType, getter);

        }

        private static Func<StringBuilder, object, bool, bool> MakeGetterWriterStrImpl_Nullable(Type objType, Type nullableType, Getter getter)
        {
            //Nullable values will be checked as usual objects or structs.
            //Object check and struct's writer will guarantee that result of get will be not null.
            using (ConstrainedSerializationContext.Acquire(getter.SerializationConstraints))
            {
                var rawWriter = Json2WriterStrT.GetRawWriter(nullableType);
                var get = getter.Get;
                var prefix = "\"" + getter.Name + "\":";
                var prefixWithComma = ",\"" + getter.Name + "\":";
                return (json, obj, comma) =>
                               {
                                   var value = get(obj);
                                   if (value == null)
                                       return comma; //return comma for indicating that values were written.
                                   json.Append(comma ? prefixWithComma : prefix);
                                   rawWriter(json, value);
                                   return true; //return true comma for indicating that values were written.
                               };

            }
        }

        private static Func<StringBuilder, object, bool, bool> MakeGetterWriterStrImpl_Class(Type objType, Type fieldType, Getter getter)
        {
            using(ConstrainedSerializationContext.Acquire(getter.SerializationConstraints))
            {
                var rawWriter = Json2WriterStrT.GetRawWriter(fieldType);
                var get = getter.Get;
                var prefix = "\"" + getter.Name + "\":";
                var prefixWithComma = ",\"" + getter.Name + "\":";
                return (json, obj, comma) =>
                    {
                        var value = get(obj);
                        if (value == null)
                            return comma; //return comma for indicating that values were written.
                        json.Append(comma ? prefixWithComma : prefix);
                        rawWriter(json, value);
                        return true; //return true comma for indicating that values were written.
                    };
            }
        }

        private static Func<StringBuilder, object, bool, bool> MakeGetterWriterStrImpl_Struct(Type objType, Type fieldType, Getter getter)
        {
            using (ConstrainedSerializationContext.Acquire(getter.SerializationConstraints))
            {
                var rawWriter = Json2WriterStrT.GetRawWriter(fieldType);
                var get = getter.Get;
                var prefix = "\"" + getter.Name + "\":";
                var prefixWithComma = ",\"" + getter.Name + "\":";
                return (json, obj, comma) =>
                    {
                        json.Append(comma ? prefixWithComma : prefix);
                        rawWriter(json, get(obj));
                        return true; //return true comma for indicating that values were written.
                    };
            }
        }
    }

}
