/*
 * Binding path with a nullable depth, an emptiness flag and a segment enumerator.
 */
namespace Assets.ViewModel.Common.Contextes.Core
{
    public interface IBindingPath
    {
        int? Depth { get; }

        bool Empty { get; }

        IPathEnumerator GetEnumerator();
    }
}
