/*
 * Context with a single SetFake method.
 */
namespace Assets.ViewModel.Common.Contextes
{
    public interface IFakeableContext
    {
        void SetFake();
    }
}
