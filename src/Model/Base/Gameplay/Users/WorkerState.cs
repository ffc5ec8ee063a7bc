/*
 * Worker state: Disabled (0), Ready or Busy.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.Model.Base.Gameplay.Users {
  public enum WorkerState {
    Disabled = 0,
    Ready = 1,
    Busy = 2
  }
}
