/*
 * Delegate that reads a value from a target object, both untyped.
 */
namespace Assets.Serialization.Json2.Utils
{
    public delegate object GenericGetter(object obj);
}
