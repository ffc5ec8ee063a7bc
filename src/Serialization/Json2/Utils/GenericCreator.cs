/*
 * Factory delegate that builds an object with no arguments, typed as object.
 */
namespace Assets.Serialization.Json2.Utils
{
    public delegate object GenericCreator();
}
