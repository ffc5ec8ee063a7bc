/*
 * Turns a parsed ArrayList of values into typed arrays, lists or other collections. The array
 * helpers copy the items into a fresh ArrayList and call ToArray. The parser factories resolve the
 * collection's creator once and return a GenericParser that builds a new collection on each call
 * and fills it in order. Overloads taking a TypeHandler run each item through TypeUtils.Cast
 * first; the others add the items as they are.
 */
using System;
using System.Collections;

using Assets.Serialization.Json2.Utils;
using Assets.Serialization.Json2.Writers;

namespace Assets.Serialization.Json2.Contracts
{
    public static class CollectionContract
    {
        public static object CreateArray(ArrayList data)
        {
            ArrayList collection = new ArrayList();
            for(int i = 0; i < data.Count; i++)
            {
                collection.Add(data[i]);
            }
            // Without a handler the result is an object[].
            return collection.ToArray();
        }

        public static object CreateArray(ArrayList data, TypeHandler handlerItem)
        {
            ArrayList collection = new ArrayList();
            for(int i = 0; i < data.Count; i++)
            {
                object item = TypeUtils.Cast(handlerItem, data[i]);
                collection.Add(item);
            }
            // ToArray with the handler's type gives a typed array, for example int[] for an int
            // handler; an item not assignable to that type makes ToArray throw
            // InvalidCastException.
            return collection.ToArray(handlerItem.Type);
        }

        public static GenericParser MakeListParser(Type type)
        {
            GenericCreator ctor = TypeUtils.GetCreator(type);
            return new GenericParser(delegate(object value)
            {
                // The parsed value must be an ArrayList; any other type fails this cast.
                ArrayList data = (ArrayList)value;
                // ctor runs on every call, so each parse returns a new collection, never a shared
                // one.
                IList collection = (IList)ctor();
                for(int i = 0; i < data.Count; i++)
                {
                    collection.Add(data[i]);
                }
                return collection;
            });
        }

        public static GenericParser MakeListParser(Type type, TypeHandler handlerItem)
        {
            GenericCreator ctor = TypeUtils.GetCreator(type);
            return new GenericParser(delegate(object value)
            {
                ArrayList data = (ArrayList)value;
                IList collection = (IList)ctor();
                for(int i = 0; i < data.Count; i++)
                {
                    object item = TypeUtils.Cast(handlerItem, data[i]);
                    collection.Add(item);
                }
                return collection;
            });
        }

        /// <summary>
        /// For collections that do not implement IList, the supplied adder inserts each item into
        /// the new collection.
        /// </summary>
        public static GenericParser MakeCollectionParser(Type type, GenericItemAdder add)
        {
            GenericCreator ctor = TypeUtils.GetCreator(type);
            return new GenericParser(delegate(object value)
            {
                ArrayList data = (ArrayList)value;
                object collection = ctor();
                for(int i = 0; i < data.Count; i++)
                {
                    add(collection, data[i]);
                }
                return collection;
            });
        }

        public static GenericParser MakeCollectionParser(Type type, GenericItemAdder add, TypeHandler handlerItem)
        {
            GenericCreator ctor = TypeUtils.GetCreator(type);
            return new GenericParser(delegate(object value)
            {
                ArrayList data = (ArrayList)value;
                object collection = ctor();
                for(int i = 0; i < data.Count; i++)
                {
                    object item = TypeUtils.Cast(handlerItem, data[i]);
                    add(collection, item);
                }
                return collection;
            });
        }
    }
}
