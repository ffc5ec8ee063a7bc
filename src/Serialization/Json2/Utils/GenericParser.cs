/*
 * Delegate that converts one untyped value into another untyped object.
 */
namespace Assets.Serialization.Json2.Utils
{
    public delegate object GenericParser(object data);
}
