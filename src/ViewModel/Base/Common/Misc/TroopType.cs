/*
 * Troop slot type; 0 means Empty.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  using TT = TroopType;

  public enum TroopType {
    Empty = 0,
    Regular = 1,
    Strategy = 2,
    SupportGroup = 3
  }
}
