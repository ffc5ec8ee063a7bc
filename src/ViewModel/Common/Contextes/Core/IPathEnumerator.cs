/*
 * Steps through string path segments, with a count and a check before moving.
 */
namespace Assets.ViewModel.Common.Contextes.Core
{
    public interface IPathEnumerator
    {
        int Count { get; }

        bool MoveNext();

        bool CanMoveNext();

        string Current { get; }
    }
}
