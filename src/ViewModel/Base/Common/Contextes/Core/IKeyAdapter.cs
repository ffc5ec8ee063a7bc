/*
 * Exposes a 64-bit key for an item.
 */
namespace Assets.ViewModel.Base.Common.Contextes.Core {
  public interface IKeyAdapter {
    long Key { get; }
  }
}
