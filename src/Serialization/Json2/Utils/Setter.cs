/*
 * Pairs a member name with its type handler and setter delegate.
 */
namespace Assets.Serialization.Json2.Utils
{
    public class Setter
    {
        public string Name;
        public TypeHandler Handler;
        public GenericSetter Set;
    }
}
