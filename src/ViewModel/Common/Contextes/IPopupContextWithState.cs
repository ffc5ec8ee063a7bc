/*
 * Popup context that also accepts an untyped state object.
 */
namespace Assets.ViewModel.Common.Contextes
{
    public interface IPopupContextWithState : IPopupContext
    {
        void SetState(object state);
    }
}
