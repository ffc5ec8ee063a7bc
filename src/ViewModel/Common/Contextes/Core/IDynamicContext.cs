/*
 * Context that can record a binding it depends on.
 */
namespace Assets.ViewModel.Common.Contextes.Core
{
    public interface IDynamicContext
    {
        void AddBindingDependency(IBinding binding);
    }
}
