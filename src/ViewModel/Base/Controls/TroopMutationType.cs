/*
 * Whether a troop can mutate; 0 means None.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Controls {
  using TMT = TroopMutationType;

  public enum TroopMutationType {
    None = 0,
    Allowed = 1,
    Forbidden = 2
  }
}
