/*
 * Binding contract that can reset or update its context.
 */
namespace Assets.ViewModel.Common.Contextes.Core
{
    public interface IBinding
    {
        void ResetContext();

        void UpdateContext();
    }
}
