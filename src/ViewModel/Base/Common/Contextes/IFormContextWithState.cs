/*
 * A form context whose state is read and written as an untyped object.
 */
namespace Assets.ViewModel.Base.Common.Contextes {
  public interface IFormContextWithState {
    object RawState { get; set; }
  }
}
