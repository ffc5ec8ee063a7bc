/*
 * Object with a single InstantiateInit hook.
 */
namespace Assets.Views.Common.Utils
{
    public interface IInstantiateInitable
    {
        void InstantiateInit();
    }
}
