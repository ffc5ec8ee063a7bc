/*
 * Builds JSON array writers for arrays, lists and other enumerables, with TextBuffer and
 * StringBuilder output, and writes byte arrays as Base64 strings. MakeWriter and MakeWriterStr
 * pick a writer from the runtime type, look up the element writer once through Json2WriterT or
 * Json2WriterStrT, and return a closure that emits '[', the elements separated by ',', and ']'. A
 * null result means the factory gives the type no array writer, as for BitArray and Stack. The
 * Json2Writer overload instead hands each item to the writer's own Write.
 */
using System;
using System.Collections;
using System.Text;

using UnityEngine;

using Assets.Serialization.Json2.Writers;
using Assets.Serialization.Json2.Utils;

using Base.Common.Buffers;

namespace Assets.Serialization.Json2.Contracts
{
    public static class ArrayContract
    {
        /// <summary>
        /// Each item goes through the full Json2Writer, so its type is resolved per element; a
        /// comma precedes every item but the first, and an empty sequence gives [].
        /// </summary>
        public static void Write(Json2Writer w, IEnumerable array)
        {
            w.Json.Append('[');
            bool appendComma = false;
            foreach(object item in array)
            {
                if(appendComma)
                {
                    w.Json.Append(',');
                }

                w.Write(item);

                appendComma = true;
            }
            w.Json.Append(']');
        }

        public static void Write (TextBuffer json, byte[] bytes)
        {
            // The bytes become one Base64 JSON string rather than an array of numbers; for example
            // bytes 1, 2, 3 give "AQID".
            StringContract.WriteFast(json, Convert.ToBase64String(bytes, 0, bytes.Length));
        }

        public static void WriteStr (StringBuilder json, object bytesObj)
        {
            // Takes object to fit the StringBuilder writer delegate shape; the object must hold a
            // byte[].
            byte[] bytes = bytesObj as byte[];
            StringContract.WriteFastStr(json, Convert.ToBase64String(bytes, 0, bytes.Length));
        }

        #region Writers create

        public static Action<TextBuffer, IEnumerable> MakeWriter(Type type)
        {
            // These types get no array writer, and the caller receives null.
            if(type == typeof(BitArray) || type == typeof(Stack)) return null;

            // This catches generic types derived from the non-generic Stack.
            if(type.IsGenericType && typeof(Stack).IsAssignableFrom(type)) return null;

            // Arrays get a writer for their element type; for example int[] uses the int writer.
            if(type.IsArray)
            {
                Type typeItem = type.GetElementType();
                return MakeArrayWriter(typeItem);
            }

            // Only a generic type that also implements IList gets the indexed list writer, keyed
            // by its first generic argument; for example List<float> uses the float writer. Other
            // generic types fall through.
            if(type.IsGenericType)
            {
                Type typeItem = type.GetGenericArguments()[0];
                if(typeof(IList) .IsAssignableFrom(type))
                {
                    return MakeListWriter(typeItem);
                }
            }

            // Any remaining enumerable, generic or not, is written item by item from ToString; for
            // example a Dictionary<string,int> entry is passed on as the string "[a, 1]".
            if(typeof(IEnumerable).IsAssignableFrom(type))
            {
                return MakeEnumerableRawWriter();
            }

            return null;
        }

        static Action<TextBuffer, IEnumerable> MakeArrayWriter(Type itemType)
        {
            return MakeArrayWriterImpl(itemType);
        }

        static Action<TextBuffer, IEnumerable> MakeArrayWriterImpl(Type itemType)
        {
            // The element writer is looked up once, when the writer is built, and the closure
            // reuses it on every call.
            Action<TextBuffer, object> writeItem = Json2WriterT.GetWriter(itemType);
            Action<TextBuffer, IEnumerable> func = (json, arrayObj) =>
                {
                    // Elements are read through Array.GetValue, which boxes value-type elements
                    // before writeItem sees them.
                    Array array = arrayObj as Array;

                    json.Append('[');
                    int count = array.Length;
                    // The loop writes an element and stops after the last one before any comma is
                    // added, so three elements give two commas and an empty array gives [].
                    if(count > 0)
                    {
                        int i = 0;
                        for(;;)
                        {
                            writeItem(json, array.GetValue(i));
                            if(++i == count) break;

                            json.Append(',');
                        }
                    }
                    json.Append(']');
                };
            return func;
        }

        static Action<TextBuffer, IEnumerable> MakeListWriter(Type itemType)
        {
            return MakeListWriterImpl(itemType);
        }

        static Action<TextBuffer, IEnumerable> MakeListWriterImpl(Type itemType)
        {
            Action<TextBuffer, object> writeItem = Json2WriterT.GetWriter(itemType);
            Action<TextBuffer, IEnumerable> func = (json, listObj) =>
                {
                    // Elements are read by IList index and Count, so no enumerator is created.
                    IList list = listObj as IList;

                    json.Append('[');
                    int count = list.Count;
                    if(count > 0)
                    {
                        int i = 0;
                        for(;;)
                        {
                            writeItem(json, list[i]);
                            if(++i == count) break;

                            json.Append(',');
                        }
                    }
                    json.Append(']');
                };
            return func;
        }

        static Action<TextBuffer, object> MakeEnumerableWriter(Type itemType)
        {
            return MakeEnumerableWriterImpl(itemType);
        }

        static Action<TextBuffer, object> MakeEnumerableWriterImpl(Type itemType)
        {
            Action<TextBuffer, object> writeItem = Json2WriterT.GetWriter(itemType);
            Action<TextBuffer, object> func = (json, arrayObj) =>
            {
                IEnumerable array = arrayObj as IEnumerable;

                json.Append('[');
                // The first MoveNext decides between an empty and a filled array; after each item
                // a failed MoveNext ends the loop before a comma, so no trailing comma is written.
                IEnumerator enumerator = array.GetEnumerator();
                if(enumerator.MoveNext())
                {
                    for(;;)
                    {
                        writeItem(json, enumerator.Current);
                        if(!enumerator.MoveNext()) break;

                        json.Append(',');
                    }
                }
                json.Append(']');
            };
            return func;
        }

        static Action<TextBuffer, IEnumerable> MakeEnumerableRawWriter()
        {
            return MakeEnumerableRawWriterImpl();
        }

        static Action<TextBuffer, IEnumerable> MakeEnumerableRawWriterImpl()
        {
            // Every item is converted with ToString and written with the string writer, so an item
            // 1 is passed on as "1".
            Action<TextBuffer, object> writeItem = Json2WriterT.GetWriter(typeof(string));
            Action<TextBuffer, IEnumerable> func = (json, array) =>
                {
                    json.Append('[');
                    IEnumerator enumerator = array.GetEnumerator();
                    if(enumerator.MoveNext())
                    {
                        for(;;)
                        {
                            writeItem(json, enumerator.Current.ToString());
                            if(!enumerator.MoveNext()) break;
                            
                            json.Append(',');
                        }
                    }
                    json.Append(']');
                };
            return func;
        }

        #endregion

        #region StringBuilder Writer

        public static Action<StringBuilder, object> MakeWriterStr (Type type)
        {
            // These exclusions are the same as in MakeWriter, except that the generic check
            // matches the closed Stack<T> itself, built from the type's first generic argument.
            if(type == typeof(BitArray) || type == typeof(Stack)) return null;

            if(type.IsGenericType && type == typeof(System.Collections.Generic.Stack<>).MakeGenericType(new Type[] { type.GetGenericArguments()[0] })) return null;

            // Arrays use the element writer from Json2WriterStrT.
            if(type.IsArray)
            {
                Type typeItem = type.GetElementType();
                return MakeArrayWriterStr(type, typeItem);
            }

            // This check must come before the generic enumerable one below, so that lists keep
            // indexed access.
            if(type.IsGenericType)
            {
                Type typeItem = type.GetGenericArguments()[0];
                if(typeof(IList) .IsAssignableFrom(type))
                {
                    return MakeListWriterStr(typeItem);
                }
            }

            // Generic enumerables that are not IList, such as HashSet<int>, get an
            // enumerator-based writer for their first generic argument.
            if(type.IsGenericType)
            {
                Type itemType = type.GetGenericArguments()[0];
                if(typeof(IEnumerable).IsAssignableFrom(type))
                {
                    return MakeEnumerableWriterStr(itemType);
                }
            }

            // Non-generic enumerables fall back to writing each item's ToString through the string
            // writer.
            if(typeof(IEnumerable).IsAssignableFrom(type))
            {
                return MakeEnumerableRawWriterStr();
            }

            return null;
        }

        static Action<StringBuilder, object> MakeArrayWriterStr(Type arrayType, Type typeItem)
        {
            return MakeArrayWriterStrImpl(arrayType, typeItem);
        }

        static Action<StringBuilder, object> MakeArrayWriterStrImpl(Type arrayType, Type typeItem)
        {
            // This works the same way as MakeArrayWriterImpl, but writes into a StringBuilder.
            Action<StringBuilder, object> writeItem = Json2WriterStrT.GetWriter(typeItem);
            Action<StringBuilder, object> func = (json, arrayObj) =>
            {
                Array array = arrayObj as Array;

                json.Append('[');
                int count = array.Length;
                if(count > 0)
                {
                    int i = 0;
                    for(;;)
                    {
                        writeItem(json, array.GetValue(i));
                        if(++i == count) break;

                        json.Append(',');
                    }
                }
                json.Append(']');
            };
            return func;
        }

        static Action<StringBuilder, object> MakeListWriterStr(Type typeItem)
        {
            return MakeListWriterStrImpl(typeItem);
        }

        static Action<StringBuilder, object> MakeListWriterStrImpl(Type itemType)
        {
            // This works the same way as MakeListWriterImpl: the elements are read by index, and
            // the element writer is resolved once.
            Action<StringBuilder, object> writeItem = Json2WriterStrT.GetWriter(itemType);
            Action<StringBuilder, object> func = (json, listObj) =>
                {
                    IList list = listObj as IList;

                    json.Append('[');
                    int count = list.Count;
                    if(count > 0)
                    {
                        int i = 0;
                        for(;;)
                        {
                            writeItem(json, list[i]);
                            if(++i == count) break;

                            json.Append(',');
                        }
                    }
                    json.Append(']');
                };
            return func;
        }

        static Action<StringBuilder, object> MakeEnumerableWriterStr(Type itemType)
        {
            return MakeEnumerableWriterStrImpl(itemType);
        }

        static Action<StringBuilder, object> MakeEnumerableWriterStrImpl(Type itemType)
        {
            // The element writer is resolved once for the generic argument; the items still arrive
            // as object from the enumerator.
            Action<StringBuilder, object> writeItem = Json2WriterStrT.GetWriter(itemType);
            Action<StringBuilder, object> func = (json, enumerableObj) =>
            {
                IEnumerable enumerable = enumerableObj as IEnumerable;

                json.Append('[');
                // No comma follows the last item, because the loop ends as soon as MoveNext fails.
                IEnumerator enumerator = enumerable.GetEnumerator();
                if(enumerator.MoveNext())
                {
                    for(;;)
                    {
                        writeItem(json, enumerator.Current);
                        if(!enumerator.MoveNext()) break;
                        
                        json.Append(',');
                    }
                }
                json.Append(']');
            };
            return func;
        }

        static Action<StringBuilder, object> MakeEnumerableRawWriterStr()
        {
            return MakeEnumerableRawWriterStrImpl();
        }

        static Action<StringBuilder, object> MakeEnumerableRawWriterStrImpl()
        {
            // The string writer is resolved once, and each item's ToString result is written with
            // it.
            Action<StringBuilder, object> writeItem = Json2WriterStrT.GetWriter(typeof(string));
            Action<StringBuilder, object> func = (json, arrayObj) =>
            {
                IEnumerable array = arrayObj as IEnumerable;

                json.Append('[');
                IEnumerator enumerator = array.GetEnumerator();
                if(enumerator.MoveNext())
                {
                    for(;;)
                    {
                        writeItem(json, enumerator.Current.ToString());
                        if(!enumerator.MoveNext()) break;
                        
                        json.Append(',');
                    }
                }
                json.Append(']');
            };
            return func;
        }

        #endregion
    }
}
