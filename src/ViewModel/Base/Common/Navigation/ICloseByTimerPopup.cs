#region using

using System;

#endregion

namespace Assets.ViewModel.Base.Common.Navigation {
  public interface ICloseByTimerPopup: IPopupState, IPopup {
    /// <summary>
    /// The state argument carries the deadline.
    /// </summary>
    void Open(IDeadlineState state, Action<PopupType, bool> closeCallback);
  }
}
