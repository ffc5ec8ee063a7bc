/*
 * A popup that opens with an untyped state and a close callback, and that can be closed or asked
 * to cancel.
 */
#region using

using System;

#endregion

namespace Assets.ViewModel.Base.Common.Navigation {
  public interface IPopup: IPopupState {
    void Open(object state, Action<PopupType, bool> closeCallback);
    void Close();
    void TryCancel();
  }
}
