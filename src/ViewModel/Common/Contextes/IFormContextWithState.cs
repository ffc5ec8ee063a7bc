/*
 * Form context whose state is read and written as an untyped object.
 */
namespace Assets.ViewModel.Common.Contextes
{
    public interface IFormContextWithState
    {
        object RawState { get; set; }
    }
}
