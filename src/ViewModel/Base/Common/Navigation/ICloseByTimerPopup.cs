/*
 * A popup opened with a deadline; its close callback receives the popup type and a bool.
 */
#region using

using System;
using Assets.ViewModel.Common.Navigation;

#endregion

namespace Assets.ViewModel.Base.Common.Navigation {
  public interface ICloseByTimerPopup: IPopupState, IPopup {
    void Open(IDeadlineState state, Action<PopupType, bool> closeCallback);
  }
}
