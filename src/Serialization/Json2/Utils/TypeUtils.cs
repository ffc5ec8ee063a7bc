/*
 * Builds and caches the reflection-based pieces the JSON reader and writer run on: object
 * creators, collection item adders, per-type parse handlers, and the member setter and getter
 * lists. GetTypeHandler is the entry point for parsing: under one lock it registers an empty
 * TypeHandler, then fills in its nullability flag and a parser picked by BuildParser from the
 * type's shape. Nested lookups made while a handler is being built go through GetTypeHandlerImpl,
 * so a type that refers back to itself gets the registered, still-incomplete handler instead of
 * starting a second build. GetSetters and GetGetters turn members carrying JsonAttribute into
 * name-keyed accessors. Getter lists are cached per type, or per constraint key while the
 * constrained serialization context is skipping anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets.Serialization.Json2.Contracts;
namespace Assets.Serialization.Json2.Utils
{
    internal static class TypeUtils
    {
        /// <summary>
        /// Cache of generated creators keyed by the type to instantiate; filled by GetCreator.
        /// </summary>
        private static readonly ConcurrentDictionaryCustom<Type, GenericCreator> TypeToCreator = new ConcurrentDictionaryCustom<Type, GenericCreator>();
        /// <summary>
        /// Cache of generated item adders keyed only by the collection type, so the item type given
        /// on the first build for a type is the one kept.
        /// </summary>
        private static readonly ConcurrentDictionaryCustom<Type, GenericItemAdder> TypeToAdder = new ConcurrentDictionaryCustom<Type, GenericItemAdder>();

        /// <summary>
        /// Serializes the building of type handlers, so that a handler is built only once.
        /// </summary>
        private static readonly object HandlerBuildingLock = new object();

        /// <summary>
        /// Handlers registered before their parser is built, so that recursive types can reference them.
        /// </summary>
        private static readonly ConcurrentDictionaryCustom<Type, TypeHandler> TypeToTypeHandlerImpl = new ConcurrentDictionaryCustom<Type, TypeHandler>();
        /// <summary>
        /// Cached instances of handlers between calls.
        /// </summary>
        private static readonly ConcurrentDictionaryCustom<Type, TypeHandler> TypeToTypeHandler = new ConcurrentDictionaryCustom<Type, TypeHandler>();

        /// <summary>
        /// Setter maps per type, keyed by JSON name. They are built once without any constraint
        /// context, because setters are never filtered by skips or tags.
        /// </summary>
        private static readonly ConcurrentDictionaryCustom<Type, Dictionary<string, Setter>> TypeToSetters = new ConcurrentDictionaryCustom<Type, Dictionary<string, Setter>>();
        private static readonly ConcurrentDictionaryCustom<Type, List<Getter>> TypeToGetters = new ConcurrentDictionaryCustom<Type, List<Getter>>();
        /// <summary>
        /// Getter lists built while the constrained context skipped something, keyed by the
        /// constraints active for that type at the time.
        /// </summary>
        private static readonly ConcurrentDictionaryCustom<SerializationConstraints, List<Getter>> ConstrainedKeyToGetters = new ConcurrentDictionaryCustom<SerializationConstraints, List<Getter>>();

        /// <summary>
        /// Returns the cached creator or generates one with CodeGenUtils. Any failure is rethrown
        /// as Json2Exception carrying the type name and the inner exception.
        /// </summary>
        public static GenericCreator GetCreator(Type type)
        {
            GenericCreator creator;
            if (TypeToCreator.TryGetValue(type, out creator))
            {
                return creator;
            }

            try
            {
                creator = CodeGenUtils.MakeCreator(type);
                TypeToCreator.TryAdd(type, creator);

                return creator;
            }
            catch (Exception e)
            {
                throw new Json2Exception(string.Format("Failed to generate object creator for type {0}:\r\n{1}", type.FullName, e), e);
            }
        }

        /// <summary>
        /// Same cache-then-generate pattern as GetCreator. The lookup uses only type, so a second
        /// call with a different itemType gets the adder built for the first one.
        /// </summary>
        public static GenericItemAdder GetItemAdder(Type type, Type itemType)
        {
            GenericItemAdder adder;
            if (TypeToAdder.TryGetValue(type, out adder))
            {
                return adder;
            }

            try
            {
                adder = CodeGenUtils.MakeItemAdder(type, itemType);
                TypeToAdder.TryAdd(type, adder);

                return adder;
            }
            catch (Exception e)
            {
                throw new Json2Exception(string.Format("Failed to generate collection item inserter for type {0}:\r\n{1}", type.FullName, e), e);
            }
        }

        /// <summary>
        /// Find or register type handler for given type.
        /// </summary>
        public static TypeHandler GetTypeHandler(Type type)
        {
            TypeHandler handler;
            if (TypeToTypeHandler.TryGetValue(type, out handler))
            {
                return handler;
            }
            // The lock is reentrant for the owning thread, so BuildParser can call back into
            // GetTypeHandler for item or member types without deadlocking. Other threads wait
            // until the whole build finishes.
            lock (HandlerBuildingLock)
            {
                //double check if someone registered handler already
                if (TypeToTypeHandler.TryGetValue(type, out handler))
                {
                    return handler;
                }
                handler = new TypeHandler() { Type = type };
                // Registering before building lets a recursive reference (an array of the type, or
                // a member of its own type resolved through GetTypeHandlerImpl) find this same
                // object while its Parse is still unset.
                TypeToTypeHandlerImpl.TryAdd(type, handler);
                BuildTypeHandler(handler, type);
                // The handler is published to the main cache only after it is fully built, so the
                // lock-free read at the top never returns a half-built handler.
                TypeToTypeHandler.TryAdd(type, handler);
                return handler;
            }
        }

        /// <summary>
        /// Find or register type handler for given type.
        /// </summary>
        private static TypeHandler GetTypeHandlerImpl(Type type)
        {
            TypeHandler handler;
            if (TypeToTypeHandlerImpl.TryGetValue(type, out handler))
            {
                return handler;
            }
            return GetTypeHandler(type);
        }

        public static object Cast(TypeHandler info, object value)
        {
            // Null is returned as-is only for classes, interfaces and Nullable<T>. Any other null goes on to
            // Parse.
            if (value == null && info.IsNullableType)
            {
                return null;
            }
            return info.Parse(value);
        }

        /// <summary>
        /// IsNullableType is taken from the original type, before BuildParser unwraps
        /// Nullable&lt;T&gt;. An int? handler therefore passes null through Cast while parsing
        /// other values as int.
        /// </summary>
        private static void BuildTypeHandler(TypeHandler handler, Type type)
        {
            // This is true for classes, interface types and Nullable<T>, and false for structs and
            // enums.
            handler.IsNullableType = type.IsClass || type.IsInterface || Nullable.GetUnderlyingType(type) != null;
            handler.Parse = BuildParser(type);
        }

        /// <summary>
        /// Picks a parser by testing the type in a fixed order, so the first matching branch wins.
        /// Enums must come before the IsValueType catch-all. IDictionary must come before
        /// IList/ICollection, because dictionaries also implement ICollection. Nullable&lt;T&gt; is
        /// unwrapped first, so T's parser handles non-null values.
        /// </summary>
        private static GenericParser BuildParser(Type type)
        {
            Type nullableUnderlyingType = Nullable.GetUnderlyingType(type);
            if (nullableUnderlyingType != null) 
            {
                type = nullableUnderlyingType;
            }

            if (type == typeof(int) || type == typeof(int?))
            {
                return (value) => { return NumberContract.CreateInt((string)value); };
            }

            if (type == typeof(long) || type == typeof(long?))
            {
                return (value) => { return NumberContract.CreateLong((string)value); };
            }

            if (type == typeof(bool) || type == typeof(bool?))
            {
                return (value) => { return BoolContract.CreateBool(value); };
            }

            if (type.IsEnum)
            {
                // The lambda captures the unwrapped type, so for a Nullable<MyEnum> the result is
                // a MyEnum value.
                return (value) => { return EnumContract.CreateEnum(type, (string)value); };
            }

            if (type == typeof(string))
            {
                return (value) => { return StringContract.CreateString(value); };
            }

            if (type == typeof(char))
            {
                return (value) => { return StringContract.CreateChar(value); };
            }

            if (type == typeof(Guid) || type == typeof(Guid?))
            {
                return (value) => { return GuidContract.CreateGuid((string)value); };
            }

            if (type == typeof(DateTime) || type == typeof(DateTime?))
            {
                return (value) => { return DateTimeContract.CreateDateTime((string)value); };
            }

            if (type == typeof(TimeSpan) || type == typeof(TimeSpan?))
            {
                return (value) => { return DateTimeContract.CreateTimeSpan((string)value); };
            }

            // Any other struct (double, decimal, float and so on) is converted with
            // Convert.ChangeType under the invariant culture. For example, a double target and the
            // string "1.5" give 1.5 regardless of the thread culture.
            if (type.IsValueType)
            {
                return (value) => { return Convert.ChangeType(value, type, CultureInfo.InvariantCulture); };
            }

            if (type == typeof(Base.Common.Buffers.TextBuffer))
            {
                return (value) => { return StringContract.CreateTextBuffer(value); };
            }
            if (type == typeof(char[]))
            {
                return (value) => { return StringContract.CreateCharArray(value); };
            }
            if (type == typeof(byte[]))
            {
                // A byte array is expected as one Base64 string, not as a JSON array of numbers.
                return (value) => { return Convert.FromBase64String((string)value); };
            }

            // An array parser receives its items as an ArrayList and converts each one with the
            // element type's handler.
            if (type.IsArray)
            {
                Type itemType = type.GetElementType();
                TypeHandler itemHandler = GetTypeHandlerImpl(itemType);
                return (value) => CollectionContract.CreateArray((ArrayList)value, itemHandler);
            }

            Type[] genericArgs = type.IsGenericType ? type.GetGenericArguments() : null;

            // The bare non-generic IDictionary interface is read into a Dictionary<object,
            // object>.
            if (type == typeof(IDictionary))
            {
                Type genericDict = typeof(Dictionary<object, object>);
                return DictionaryContract.MakeDictionaryParser(genericDict);
            }

            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                return DictionaryContract.MakeDictionaryParser(type);
            }

            // Bare non-generic list interfaces cannot be instantiated, so they are read into an
            // ArrayList.
            if (type == typeof(IList) || type == typeof(ICollection) || type == typeof(IEnumerable))
            {
                Type arrayType = typeof(ArrayList);
                return CollectionContract.MakeListParser(arrayType);
            }

            // For concrete collections, a non-generic type gets an adder for object items and no
            // item handler. A generic type takes its first generic argument as the item type and
            // parses each item with that type's handler.
            if (typeof(IList).IsAssignableFrom(type) || typeof(ICollection).IsAssignableFrom(type))
            {
                if (genericArgs == null)
                {
                    return CollectionContract.MakeCollectionParser(type, GetItemAdder(type, typeof(object)));
                }
                Type itemType = genericArgs[0];
                TypeHandler itemHandler = GetTypeHandlerImpl(itemType);
                GenericItemAdder adder = GetItemAdder(type, itemType);
                return CollectionContract.MakeCollectionParser(type, adder, itemHandler);
            }

            // A generic collection interface (a request DTO's IEnumerable<T>) is read into the
            // List<T> that implements it.
            if (type.IsInterface && genericArgs != null && genericArgs.Length == 1 &&
                type.IsAssignableFrom(typeof(List<>).MakeGenericType(genericArgs)))
            {
                // The recursion on List<T> lands in the IList branch above. IList<T>,
                // ICollection<T>, IEnumerable<T> and IReadOnlyList<T> all take this route, because
                // none of them implements the non-generic IList or ICollection.
                return BuildParser(typeof(List<>).MakeGenericType(genericArgs));
            }

            // Anything left here that is an interface or abstract class cannot be created, so it
            // fails when the handler is built rather than during parsing.
            if (type.IsInterface || type.IsAbstract)
            {
                throw new Json2Exception("Unable to generate JSON parser for interface or abstract type " + type.FullName);
            }

            return ObjectContract.MakeObjectParser(type);
        }

        /// <summary>
        /// Builds a JSON-name-to-setter map from fields first, then writable properties, including
        /// non-public ones. A name found twice, even between a field and a property, throws. The
        /// map is cached per type.
        /// </summary>
        public static Dictionary<string, Setter> GetSetters(Type type)
        {
            if (type.IsValueType)
            {
                throw new Json2Exception("Unable to generate setter for value type " + type.FullName);
            }

            Dictionary<string, Setter> setters;
            // look for cached setters first
            if (TypeToSetters.TryGetValue(type, out setters))
            {
                return setters;
            }

            setters = new Dictionary<string, Setter>();

            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo field in fields)
            {
                SerializationConstraints constraints;
                string[] tags;
                var jsonName = FilterField(field, out constraints, out tags);
                if (jsonName == null)
                {
                    continue;
                }
                if (setters.ContainsKey(jsonName))
                {
                    throw new Json2Exception(
                            String.Format("Found ambigous JSON name '{0}' in the type {1} on field setter generation",
                                          jsonName, type.FullName));
                }
                var setter = new Setter
                {
                    Handler = GetTypeHandlerImpl(field.FieldType),
                    Set = CodeGenUtils.MakeFieldSetter(type, field),
                };
                setters.Add(jsonName, setter);
            }

            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                if (!property.CanWrite)
                {
                    continue;
                }
                SerializationConstraints constraints;
                string[] tags;
                var jsonName = FilterProperty(property, true, out constraints, out tags);
                if (jsonName == null)
                {
                    continue;
                }
                if (setters.ContainsKey(jsonName))
                {
                    throw new Json2Exception(
                            String.Format("Found ambigous JSON name '{0}' in the type {1} on property setter generation",
                                          jsonName, type.FullName));
                }
                var setter = new Setter
                {
                    Handler = GetTypeHandlerImpl(property.PropertyType),
                    Set = CodeGenUtils.MakePropertySetter(type, property),
                };
                setters.Add(jsonName, setter);
            }
            TypeToSetters.TryAdd(type, setters);
            return setters;
        }

        /// <summary>
        /// Builds getters in the order of fields first, then readable properties. JSON names must
        /// be unique across both. Members whose JSON name is key-skipped, or whose tags are
        /// tag-skipped, in the current constrained context are left out.
        /// </summary>
        internal static List<Getter> GetGetters(Type type)
        {
            if (type.IsValueType)
            {
                throw new Json2Exception("Unable to generate getter for value type " + type.FullName);
            }

            List<Getter> getters; SerializationConstraints keyConstraints = null;
            // With no active skips, the list depends only on the type. Otherwise the active
            // constraints decide which members survive, so the list is cached under the constraint
            // key and not under the type.
            if (!ConstrainedSerializationContext.IsAnythingSkipped())
            {
                // look for cached getters first
                if (TypeToGetters.TryGetValue(type, out getters))
                {
                    return getters;
                }
            }
            else
            {
                keyConstraints = ConstrainedSerializationContext.GetCurrentConstraints(type);
                if (ConstrainedKeyToGetters.TryGetValue(keyConstraints, out getters))
                {
                    return getters;
                }
            }

            getters = new List<Getter>();
            HashSet<string> nameHash = new HashSet<string>();

            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo field in fields)
            {
                SerializationConstraints constraints;
                string[] tags;
                var jsonName = FilterField(field, out constraints, out tags);
                // A key skip matches the JSON name, which is the member name when the attribute
                // gives none.
                if (jsonName == null || ConstrainedSerializationContext.IsKeySkipped(jsonName) ||
                    (tags != null && ConstrainedSerializationContext.IsTagsSkipped(tags)))
                {
                    continue;
                }
                if (!nameHash.Add(jsonName))
                {
                    throw new Json2Exception(
                            String.Format("Found ambigous JSON name '{0}' in the type {1} on field getter generation",
                                          jsonName, type.FullName));
                }
                var getter = new Getter
                {
                    Name = jsonName,
                    Type = field.FieldType,
                    Get = CodeGenUtils.MakeFieldGetter(type, field),
                    GetT = CodeGenUtils.MakeFieldGetterT(type, field),
                    SerializationConstraints = constraints,
                };
                getters.Add(getter);
            }

            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                if (!property.CanRead)
                {
                    continue;
                }
                SerializationConstraints constraints;
                string[] tags;
                var jsonName = FilterProperty(property, false, out constraints, out tags);
                if (jsonName == null || ConstrainedSerializationContext.IsKeySkipped(jsonName) ||
                    (tags != null && ConstrainedSerializationContext.IsTagsSkipped(tags)))
                {
                    continue;
                }
                if (!nameHash.Add(jsonName))
                {
                    throw new Json2Exception(
                            String.Format("Found ambigous JSON name '{0}' in the type {1} on property getter generation",
                                          jsonName, type.FullName));
                }
                var getter = new Getter
                {
                    Name = jsonName,
                    Type = property.PropertyType,
                    Get = CodeGenUtils.MakePropertyGetter(type, property),
                    GetT = CodeGenUtils.MakePropertyGetterT(type, property),
                    SerializationConstraints = constraints,
                };
                getters.Add(getter);
            }

            // The list is stored in the same cache it was looked up in, so a filtered list never
            // lands in the per-type cache.
            if (keyConstraints != null)
            {
                ConstrainedKeyToGetters.TryAdd(keyConstraints, getters);
            }
            else
            {
                TypeToGetters.TryAdd(type, getters);
            }
            return getters;
        }

        /// <summary>
        /// Members are opt-in: a field is serialized only if it has JsonAttribute and no
        /// JsonSkipAttribute, and JsonSkip wins when both are present. Inherited attributes count,
        /// and only the first JsonAttribute is read.
        /// </summary>
        private static string FilterField(FieldInfo f, out SerializationConstraints constraints, out string[] tags)
        {
            constraints = null;
            tags = null;
            // filter all [JsonSkip]s
            if (f.GetCustomAttributes(typeof(JsonSkipAttribute), true).Length > 0)
            {
                return null;
            }
            object[] attributes = f.GetCustomAttributes(typeof(JsonAttribute), true);
            if (attributes.Length > 0)
            {
                JsonAttribute attribute = (JsonAttribute)attributes[0];
                constraints = BuildConstraints(f.FieldType, attribute);
                tags = BuildTags(attribute);
                return attribute.PropertyName ?? f.Name;
            }
            return null;
        }

        /// <summary>
        /// Same rules as FilterField, applied to properties.
        /// </summary>
        private static string FilterProperty(PropertyInfo p, bool set, out SerializationConstraints constraints, out string[] tags)
        {
            constraints = null;
            tags = null;
            // filter all [JsonSkip]s
            if (p.GetCustomAttributes(typeof(JsonSkipAttribute), true).Length > 0)
            {
                return null;
            }
            object[] attributes = p.GetCustomAttributes(typeof(JsonAttribute), true);
            if (attributes.Length > 0)
            {
                JsonAttribute attribute = (JsonAttribute)attributes[0];
                constraints = BuildConstraints(p.PropertyType, attribute);
                tags = BuildTags(attribute);
                return attribute.PropertyName ?? p.Name;
            }
            return null;
        }

        /// <summary>
        /// Returns null unless SkipKeys or SkipTags is set. A SkipDepth given on its own therefore
        /// creates no constraints.
        /// </summary>
        private static SerializationConstraints BuildConstraints(Type type, JsonAttribute attribute)
        {
            return attribute.SkipKeys == null && attribute.SkipTags == null ? null :
                new SerializationConstraints(type, attribute.SkipKeys, attribute.SkipTags, attribute.SkipDepth);
        }

        /// <summary>
        /// Splits the comma-separated Tags string, trims each part and drops empty ones. For
        /// example, " a, b,,c " gives ["a", "b", "c"].
        /// </summary>
        private static string[] BuildTags(JsonAttribute attribute)
        {
            return attribute.Tags == null ? null : attribute.Tags.Split(',').Select(s => s.Trim()).Where(s => s != string.Empty).ToArray();
        }
    }
}
