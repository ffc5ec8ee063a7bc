/*
 * Delegate that writes an untyped value into a target object.
 */
namespace Assets.Serialization.Json2.Utils
{
    public delegate void GenericSetter(object target, object value);
}
