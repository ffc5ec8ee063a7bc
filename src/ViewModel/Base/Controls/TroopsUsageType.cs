/*
 * Whether a troop list is informational or selectable.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Controls {
  using TUT = TroopsUsageType;

  public enum TroopsUsageType {
    Info = 0,
    Selectable = 1
  }
}
