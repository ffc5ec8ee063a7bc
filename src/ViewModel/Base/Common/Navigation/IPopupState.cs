/*
 * Read-only popup state: type, modality, and whether the popup is open.
 */
namespace Assets.ViewModel.Base.Common.Navigation {
  public interface IPopupState {
    PopupType Type { get; }
    bool IsModal { get; }
    bool IsOpened { get; }
  }
}
