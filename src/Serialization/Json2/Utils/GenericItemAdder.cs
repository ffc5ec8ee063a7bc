/*
 * Delegate that adds an untyped item to an untyped target object.
 */
namespace Assets.Serialization.Json2.Utils
{
	public delegate void GenericItemAdder (object target, object item);
}
