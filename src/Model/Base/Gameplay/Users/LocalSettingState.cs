/*
 * Setting state kept on the device, with Disabled at 0 and Enabled at 1.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.Model.Base.Gameplay.Users {
  using LLSS = LocalSettingState;

  public enum LocalSettingState {
    Disabled = 0,
    Enabled = 1,
    TurnOff = 2, // Not implemented
    TurnOn = 3 // Not implemented
  }
}
