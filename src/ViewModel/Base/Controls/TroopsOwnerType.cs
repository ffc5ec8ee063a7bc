/*
 * Troop owner: Own (0) or Foreigh (1).
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Controls {
  public enum TroopsOwnerType {
    Own = 0,
    Foreigh = 1
  }
}
