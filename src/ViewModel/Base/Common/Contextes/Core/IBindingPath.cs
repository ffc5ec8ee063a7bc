/*
 * A binding path exposing its depth, whether it is empty, and an enumerator.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {
  public interface IBindingPath {
    int Depth { get; }
    bool Empty { get; }
    IPathEnumerator GetEnumerator();
  }
}
