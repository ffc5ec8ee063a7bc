/*
 * How far user input is blocked: not at all, clickers only, or fully.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Navigation {
  using BS = UserEditState;

  public enum UserEditState {
    Unblocked = 0,
    ClickersBlocked = 1,
    Blocked = 2
  }
}
