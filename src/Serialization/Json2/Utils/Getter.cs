/*
 * Holds one member's name, type, getter delegates and its serialization constraints.
 */
using System;

namespace Assets.Serialization.Json2.Utils
{
    internal class Getter
    {
        public string Name;
        public Type Type;
        public GenericGetter Get;
        public object GetT;
        public SerializationConstraints SerializationConstraints;
    }
}
