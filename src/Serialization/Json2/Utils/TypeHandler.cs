/*
 * Holds a target type, its nullable flag and parse delegate.
 */
using System;

namespace Assets.Serialization.Json2.Utils
{
    public class TypeHandler
    {
        public Type Type;
        public bool IsNullableType;
        public GenericParser Parse;
    }
}
