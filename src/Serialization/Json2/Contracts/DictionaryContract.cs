/*
 * Turns dictionaries into JSON objects and builds parsers that fill dictionaries from key/value
 * lists the reader has already produced. Write walks any IDictionary through a Json2Writer.
 * MakeWriter and MakeWriterStr build closures for a TextBuffer or a StringBuilder that look up key
 * and value writers once and reuse them on every call. The MakeDictionaryParser overloads resolve
 * the dictionary's creator once and return closures that convert each pair and Add it. The
 * type-discovering overload checks after each Add that Count grew; if it did not, it refills the
 * dictionary as a typed Dictionary<int,long> or Dictionary<int,int> and logs only the first such
 * switch, using the shared _emergencyMode flag.
 */
using System;
using System.Linq;
using System.Text;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Logging;
using Assets.Serialization.Json2.Writers;
using Base.Common.Buffers;
using Assets.Serialization.Json2.Utils;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;

namespace Assets.Serialization.Json2.Contracts
{
    public static class DictionaryContract
    {
        /// <summary>
        /// Set by the first parser call that sees Add fail to grow Count, so the error is logged
        /// once per process; nothing resets it, and later failures still take the emergency path,
        /// only without logging. volatile makes the set flag visible to parsers on other threads,
        /// though two threads may still both log.
        /// </summary>
        private static volatile bool _emergencyMode;
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Writes an IDictionary as a JSON object into the writer's shared buffer; each value goes
        /// back through w.Write, so nested values use whatever contract the writer picks. For
        /// example, {a:1, b:null} with SerializeNulls off yields an object holding just the a
        /// entry.
        /// </summary>
        public static void Write(Json2Writer w, IDictionary dic)
        {
            w.Json.Append('{');

            // A flag rather than a position decides the comma, because skipped null entries mean
            // the first written entry need not be the first enumerated.
            bool isFirst = true;
            foreach (DictionaryEntry dictionaryEntry in dic)
            {
                var objKey = dictionaryEntry.Key;
                var value = dictionaryEntry.Value;

                // DBNull counts as null here, so database nulls are dropped along with real nulls
                // unless SerializeNulls is set.
                if ((value == null || value is DBNull) && !w.SerializeNulls)
                    continue;

                if (isFirst)
                    isFirst = false;
                else
                    w.Json.Append(',');

                // Keys of any type are written as their ToString text through
                // StringContract.WriteFast, since JSON object names must be strings.
                StringContract.WriteFast(w.Json, objKey.ToString());

                w.Json.Append(':');

                w.Write(value);
            }

            w.Json.Append('}');
        }

        /// <summary>
        /// Builds a parser for a dictionary whose keys and values both need conversion. The creator
        /// is looked up once here, and each call of the returned closure makes a fresh instance.
        /// Input must be the List&lt;KeyValuePair&lt;string, object&gt;&gt; read for a JSON object;
        /// pairs are added in list order, and for a Dictionary&lt;,&gt; target a repeated key makes
        /// Add throw.
        /// </summary>
        public static GenericParser MakeDictionaryParser(Type type, TypeHandler handlerKey,  TypeHandler handlerValue)
        {
            var constructor = TypeUtils.GetCreator(type);
            return (v) =>
                   {
                       var reader = (List<KeyValuePair<string, object>>) v;
                       var result = (IDictionary) constructor();
                       for (int i = 0; i < reader.Count; i++)
                       {
                           var pair = reader[i];
                           var key = TypeUtils.Cast(handlerKey, pair.Key);
                           var value = TypeUtils.Cast(handlerValue, pair.Value);
                           result.Add(key, value);
                       }
                       return result;
                   };
        }
        /// <summary>
        /// Same as above, but keys stay as the raw JSON name strings, so only values go through
        /// handlerValue.
        /// </summary>
        public static GenericParser MakeDictionaryParser(Type type,  TypeHandler handlerValue)
        {
            var constructor = TypeUtils.GetCreator(type);
            return (v) =>
            {
                var reader = (List<KeyValuePair<string, object>>) v;
                var result = (IDictionary) constructor();
                for (int i = 0; i < reader.Count; i++)
                {
                    var pair = reader[i];
                    var key = pair.Key;
                    var value = TypeUtils.Cast(handlerValue, pair.Value);
                    result.Add(key, value);
                }
                return result;
            };
        }

        /// <summary>
        /// Builds a parser that finds the key and value handlers itself from each created instance,
        /// so no handlers need to be passed in.
        /// </summary>
        public static GenericParser MakeDictionaryParser(Type type)
        {
            var constructor = TypeUtils.GetCreator(type);
            return (v) =>
            {
                var reader = (List<KeyValuePair<string, object>>) v;
                var result = (IDictionary) constructor();

                // Handlers are derived on every call from the created object's own type, not from
                // the requested type. A type with exactly two generic arguments gets both
                // converters; any other type, such as a non-generic dictionary, leaves both
                // handlers null, and the raw string keys and object values are stored unchanged.
                var _type = result.GetType();
                Type[] genericArguments = _type.GetGenericArguments();

                TypeHandler keyHandler = null;
                TypeHandler valueHandler = null;
                if (genericArguments.Length == 2)
                {
                    keyHandler = TypeUtils.GetTypeHandler(genericArguments[0]);
                    valueHandler = TypeUtils.GetTypeHandler(genericArguments[1]);
                }
                for (int i = 0; i < reader.Count; i++)
                {
                    var pair = reader[i];
                    var key = keyHandler == null ? pair.Key : TypeUtils.Cast(keyHandler, pair.Key);
                    var value = valueHandler == null ? pair.Value : TypeUtils.Cast(valueHandler, pair.Value);
                    result.Add(key, value);
                    // After the i-th Add (counting from zero) Count must be i+1, so after three
                    // pairs it must be 3; any other count means Add did not grow the dictionary by
                    // exactly one. The check assumes the creator returns an empty dictionary.
                    if(result.Count!= i+1)
                    {
                        if(!_emergencyMode)
                        {
                            _emergencyMode = true;
                            // Only the first switch in the process is logged, naming the handler
                            // types, for example Dictionary<Int32,Int64>.
                            Log.ErrorFormat("IDictionary.Add() method stopped working and emergency mode will be used: " + ToDictionaryName(keyHandler, valueHandler));
                        }
                        // Hands over the same instance and the whole reader, so pairs already
                        // added are redone from the start rather than continued.
                        return ParseDictionaryInEmergencyMode(result, keyHandler, valueHandler, reader);
                    }
                }
                return result;
            };
        }

        /// <summary>
        /// Refills col through the typed Dictionary&lt;TKey,TValue&gt;.Add for two supported
        /// shapes, tried in order int/long and then int/int, and returns that same instance. Any
        /// other dictionary type ends in ApplicationException, so callers get a failure instead of
        /// a partly filled dictionary.
        /// </summary>
        private static IDictionary ParseDictionaryInEmergencyMode(IDictionary col, TypeHandler keyHandler, TypeHandler valueHandler, List<KeyValuePair<string, object>> reader )
        {
            if (TryParseDictionaryInEmergencyMode<int, long>(col, keyHandler, valueHandler, reader))
                return col;
            if (TryParseDictionaryInEmergencyMode<int, int>(col, keyHandler, valueHandler, reader))
                return col;
            throw new ApplicationException("Emergency parser for the type is not supported: " + ToDictionaryName(keyHandler, valueHandler));
        }

        private static bool TryParseDictionaryInEmergencyMode<TKey, TValue>(IDictionary col, TypeHandler keyHandler, TypeHandler valueHandler, List<KeyValuePair<string, object>> reader)
        {
            // When col is not a Dictionary<TKey,TValue>, the as-cast yields null and false is
            // returned with col untouched, which lets the caller try the next shape.
            var dic = col as Dictionary<TKey, TValue>;
            if (dic == null)
                return false;
            // Clearing drops the entries that the failed IDictionary.Add pass left behind, so the
            // count check below can again expect i+1.
            dic.Clear();
            for (int i = 0; i < reader.Count; i++)
            {
                var pair = reader[i];
                var key = keyHandler == null ? pair.Key : TypeUtils.Cast(keyHandler, pair.Key);
                var value = valueHandler == null ? pair.Value : TypeUtils.Cast(valueHandler, pair.Value);
                // The converted values are unboxed to TKey and TValue, so the handlers must yield
                // boxed int and long (or int) exactly; any other boxed type throws
                // InvalidCastException.
                dic.Add((TKey)key, (TValue)value);
                // If even the typed Add does not grow Count, there is no further fallback and
                // parsing fails with ApplicationException.
                if (dic.Count != i + 1)
                    throw new ApplicationException(ToDictionaryName(keyHandler, valueHandler) + ".Add() stopped working");
            }
            return true;
        }

        /// <summary>
        /// Formats handler types for log and exception text; a missing handler prints as null,
        /// giving Dictionary&lt;null,null&gt; when neither was found.
        /// </summary>
        private static string ToDictionaryName(TypeHandler keyHandler, TypeHandler valueHandler)
        {
            return String.Format("Dictionary<{0},{1}>", keyHandler == null ? "null" : keyHandler.Type.Name, valueHandler == null ? "null" : valueHandler.Type.Name);
        }
        /// <summary>
        /// Probes for a broken Add. It enumerates an empty Dictionary&lt;TKey,TValue&gt; through
        /// Where, Union, GroupBy, Distinct, Join and OrderBy, and after each step runs
        /// TestDictionary with the given key and value, so each log line names the step after which
        /// a fresh one-item Add no longer gives Count 1.
        /// </summary>
        public static void CheckDictionaryError<TKey, TValue>(TKey key, TValue value)
        {
            var col = new Dictionary<TKey, TValue>();
            TestDictionary("Initial", key, value);
            var items = col.Where(t => true);
            // The empty loop bodies force each deferred LINQ query to enumerate; without them the
            // operator would never run.
            foreach (var item in items)
            { }
            TestDictionary("Where", key, value);
            items = col.Union(new Dictionary<TKey, TValue>());
            foreach (var item in items)
            { }
            TestDictionary("Union", key, value);
            var groupings = col.GroupBy(t => t.Value);
            foreach (var grouping in groupings)
            { }
            TestDictionary("GroupBy", key, value);
            items = col.Distinct();
            foreach (var item in items)
            { }
            TestDictionary("Distinct", key, value);
            items = col.Join(new Dictionary<TKey, TValue>(), t => t.Value, t => t.Value, (l, r) => l);
            foreach (var item in items)
            { }
            TestDictionary("Join", key, value);
            items = col.OrderBy(t => t.Key);
            foreach (var item in items)
            { }
            TestDictionary("OrderBy", key, value);
        }

        /// <summary>
        /// Adds one pair to a new Dictionary&lt;TKey,TValue&gt; through the non-generic
        /// IDictionary.Add and logs only when Count is not 1, so any logged message reads FAILED.
        /// </summary>
        public static void TestDictionary<TKey, TValue>(string name, TKey key, TValue value)
        {
            IDictionary dic = new Dictionary<TKey, TValue>();

            dic.Add(key, value);
            if (dic.Count != 1)
            {
                Log.ErrorFormat("Dictionary<{0},{1}> test {2} ... {3}", typeof(TKey).Name, typeof(TValue).Name, name, dic.Count == 1 ? "passed" : "FAILED");
            }
        }
        /// <summary>
        /// Builds a TextBuffer writer for a dictionary type, taking the key and value types from
        /// its first two generic arguments; a type not assignable to IDictionary ends in
        /// Json2Exception.
        /// </summary>
        public static Action<TextBuffer, object> MakeWriter(Type type)
        {
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var keyType = type.GetGenericArguments()[0];
                var valueType = type.GetGenericArguments()[1];
                return MakeDictionaryWriter(type, keyType, valueType);
            }
            throw new Json2Exception("Unable to generate JSON writer for collection of type " + type.FullName);
        }
        private static Action<TextBuffer, object> MakeDictionaryWriter(Type dictType, Type keyType, Type valueType)
        {
            return MakeDictionaryWriterImpl(dictType, keyType, valueType);
        }

        /// <summary>
        /// Key and value writers are resolved once, when the closure is built, and reused on every
        /// call. String keys get no key writer and go through StringContract.WriteFast; other key
        /// types use their own writer wrapped in quotes, because JSON names must be strings, so an
        /// int key 5 is written as "5".
        /// </summary>
        private static Action<TextBuffer, object> MakeDictionaryWriterImpl(Type dictType, Type keyType, Type valueType)
        {
            var writeKey = keyType != typeof(string) ? Json2WriterT.GetWriter(keyType) : null;
            var writeValue = Json2WriterT.GetWriter(valueType);

            return (json, dictionary) =>
            {
                var dict = dictionary as IDictionary;
                json.Append('{');

                var enumerator = dict.GetEnumerator();
                // The first MoveNext, outside the loop, lets an empty dictionary produce just {};
                // inside the loop a comma is written only after MoveNext confirms another entry,
                // so no trailing comma appears.
                if (enumerator.MoveNext())
                {
                    while (true)                    
                    {
                        var current = enumerator.Current;
                        // Current is read as an object, and its Key and Value properties are
                        // fetched by reflection for each entry; this works for both
                        // DictionaryEntry and KeyValuePair items but costs a property lookup per
                        // entry.
                        var key = current.GetType().GetProperty("Key").GetValue(current, null);
                        var value = current.GetType().GetProperty("Value").GetValue(current, null);
                        if (writeKey == null)
                        {
                            StringContract.WriteFast(json, key.ToString());
                        }
                        else
                        {
                            json.Append('"');
                            writeKey(json, key);
                            json.Append('"');
                        }

                        json.Append(':');

                        writeValue(json, value);

                        if (!enumerator.MoveNext()) break;
                        json.Append(',');
                    }
                }
                
                json.Append('}');
            };
        }
        /// <summary>
        /// Unlike the writers around it, this uses the enumerator's own Key and Value without
        /// reflection, and it writes every value as ToString text through
        /// StringContract.WriteString, so a value of 5 goes down the string path rather than the
        /// number path.
        /// </summary>
        private static Action<TextBuffer, TDictionary> MakeIDictionaryWriterImpl<TDictionary>() where TDictionary : IDictionary
        {
            return (json, dict) =>
            {
                json.Append('{');

                var enumerator = dict.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    while (true)
                    {
                        var key = enumerator.Key;
                        var value = enumerator.Value;

                        StringContract.WriteFast(json, key.ToString());
                        json.Append(':');
                        StringContract.WriteString(json, value.ToString());

                        if (!enumerator.MoveNext()) break;
                        json.Append(',');
                    }
                }

                json.Append('}');
            };
        }

        /// <summary>
        /// StringBuilder counterpart of MakeWriter, with the same generic-argument rule and the
        /// same exception; it routes to the IDictionary Str writer.
        /// </summary>
        public static Action<StringBuilder, object> MakeWriterStr(Type type)
        {
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var keyType = type.GetGenericArguments()[0];
                var valueType = type.GetGenericArguments()[1];
                return MakeIDictionaryWriterStr(type, keyType, valueType);
            }
            throw new Json2Exception("Unable to generate JSON writer for collection of type " + type.FullName);
        }

        private static Action<StringBuilder, object> MakeDictionaryWriterStr(Type keyType, Type valueType)
        {
            return MakeDictionaryWriterStrImpl(keyType, valueType);
        }
        /// <summary>
        /// StringBuilder copy of MakeDictionaryWriterImpl: it writes string keys with
        /// StringContract.WriteFastStr and quotes non-string keys around the output of their own
        /// writer.
        /// </summary>
        private static Action<StringBuilder, object> MakeDictionaryWriterStrImpl(Type keyType, Type valueType)
        {
            var writeKey = keyType != typeof(string) ? Json2WriterStrT.GetWriter(keyType) : null;
            var writeValue = Json2WriterStrT.GetWriter(valueType);

            return (json, dictObj) =>
            {
                var dict = dictObj as IDictionary;

                json.Append('{');

                var enumerator = dict.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    while (true)
                    {
                        var current = enumerator.Current;
                        var key = current.GetType().GetProperty("Key").GetValue(current, null);
                        var value = current.GetType().GetProperty("Value").GetValue(current, null);
                        if (writeKey == null)
                        {
                            StringContract.WriteFastStr(json, key.ToString());
                        }
                        else
                        {
                            json.Append('"');
                            writeKey(json, key);
                            json.Append('"');
                        }

                        json.Append(':');

                        writeValue(json, value);

                        if (!enumerator.MoveNext()) break;
                        json.Append(',');
                    }
                }
                
                json.Append('}');
            };
        }
        private static Action<StringBuilder, object> MakeIDictionaryWriterStr(Type dictType, Type keyType, Type valueType)
        {
            return MakeIDictionaryWriterStrImpl(dictType, keyType, valueType);
        }
        /// <summary>
        /// Same walk as MakeDictionaryWriterStrImpl, except that string keys are passed as objects
        /// to StringContract.WriteStringStr instead of as ToString text to WriteFastStr.
        /// </summary>
        private static Action<StringBuilder, object> MakeIDictionaryWriterStrImpl(Type dictType, Type keyType, Type valueType)
        {
            var writeKey = keyType != typeof(string) ? Json2WriterStrT.GetWriter(keyType) : null;
            var writeValue = Json2WriterStrT.GetWriter(valueType);

            return (json, dictObj) =>
            {
                var dict = dictObj as IDictionary;

                json.Append('{');

                var enumerator = dict.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    while (true)
                    {
                        var current = enumerator.Current;
                        var key = current.GetType().GetProperty("Key").GetValue(current, null);
                        var value = current.GetType().GetProperty("Value").GetValue(current, null);
                        if (writeKey == null)
                        {
                            StringContract.WriteStringStr(json, key);
                        }
                        else
                        {
                            json.Append('"');
                            writeKey(json, key);
                            json.Append('"');
                        }

                        json.Append(':');

                        writeValue(json, value);

                        if (!enumerator.MoveNext()) break;
                        json.Append(',');
                    }
                }

                json.Append('}');
            };
        }


    }
}
