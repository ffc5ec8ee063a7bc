/*
 * Switchable context that resolves a binding path, for a given binding, to a command, property or
 * collection.
 */
namespace Assets.ViewModel.Common.Contextes.Core
{
    public interface IContext
    {
        bool Enabled { get; }

        void Enable();

        void Disable();

        System.Delegate FindCommand(IBindingPath path, IBinding binding);

        Property FindProperty(IBindingPath path, IBinding binding);

        Collection FindCollection(IBindingPath path, IBinding binding);
    }
}
