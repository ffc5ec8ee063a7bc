/*
 * Exposes a single long Key for objects.
 */
namespace Assets.ViewModel.Common.Contextes.Core
{
    public interface IKeyAdapter
    {
        long Key { get; }
    }
}
