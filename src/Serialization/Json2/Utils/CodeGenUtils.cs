/*
 * Builds delegates for creating objects, adding collection items and reading or writing fields and
 * properties. Each delegate goes through reflection on every call, and creators, adders and
 * setters refuse value types with a Json2Exception.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;

namespace Assets.Serialization.Json2.Utils
{
    public static class CodeGenUtils
    {
        public static GenericCreator MakeCreator(Type type)
        {  
            if (type.IsValueType)
            {
                throw new Json2Exception("Unable to generate object creator for value type " + type.FullName, null);
            }

            // Only a public parameterless constructor is found; without one,
            // GetUninitializedObject returns an instance on which no constructor or field
            // initializer has run.
            var ctor = type.GetConstructor(Type.EmptyTypes);
            if (ctor == null) return () => FormatterServices.GetUninitializedObject(type);
            return () => ctor.Invoke(null);            
        }

        public static GenericItemAdder MakeItemAdder(Type type, Type itemType)
        {
            if (type.IsValueType)
            {
                throw new Json2Exception("Unable to generate item adder for value type " + type.FullName, null);
            }

            var argTypes = new[] { itemType };
            // The first match wins in this order, and each must be public with one parameter of
            // itemType; e.g. Queue<T> resolves to Enqueue, Stack<T> to Push.
            var method =
                type.GetMethod("Add", argTypes)
                ?? type.GetMethod("Enqueue", argTypes)
                ?? type.GetMethod("Push", argTypes)
                ?? type.GetMethod("AddLast", argTypes);
            if (method == null)
            {
                throw new Json2Exception("Unable to find add item method for collection type " +type.FullName, null);
            }
            return (target, item) => method.Invoke(target, new[] { item });
        }

        /// <summary>
        /// The Type argument is unused; this returns the Func&lt;object, object&gt; below typed as
        /// object.
        /// </summary>
        public static object MakeFieldGetterT(Type type, FieldInfo fieldInfo)
        {
            return MakeFieldGetterT(fieldInfo);
        }
        
        public static Func<object, object> MakeFieldGetterT(FieldInfo fieldInfo)
        {
            return (obj => fieldInfo.GetValue(obj));
        }
        public static GenericGetter MakeFieldGetter(Type type, FieldInfo fieldInfo)
        {
            return fieldInfo.GetValue;
        }

        public static GenericSetter MakeFieldSetter(Type type, FieldInfo fieldInfo)
        {
            if (type.IsValueType)
            {
                throw new Json2Exception("Unable to generate setter for value type " + type.FullName, null);
            }
            return fieldInfo.SetValue;
        }
        
        public static object MakePropertyGetterT(Type type, PropertyInfo propertyInfo)
        {
            return MakePropertyGetterT(propertyInfo);
        }
        
        public static Func<object, object> MakePropertyGetterT(PropertyInfo propertyInfo)
        {
            // The public get accessor is looked up again on every call.
            return (obj => propertyInfo.GetGetMethod().Invoke(obj, null));
        }

        public static GenericGetter MakePropertyGetter(Type type, PropertyInfo propertyInfo)
        {
            return obj => propertyInfo.GetGetMethod().Invoke(obj, null);
        }

        public static GenericSetter MakePropertySetter(Type type, PropertyInfo propertyInfo)
        {
            if (type.IsValueType)
            {
                throw new Json2Exception("Unable to generate setter for value type " + type.FullName, null);
            }

            // The null index arguments mean this fits only non-indexed properties.
            return (target, item) => propertyInfo.SetValue(target, item, null);
        }
    }
}
