/*
 * Shows a platform message box with the given buttons and cancellability; the callback receives a
 * string.
 */
using System;

namespace Assets.ViewModel.Base.Common.Navigation {
  public interface INativeDialogs {
    void ShowMessageBox(
      string caption,
      string message,
      string[] buttons,
      bool cancellable,
      Action<string> onClickAction);
  }
}
