/*
 * Bonus tier from Silver (0) to Greatest (3).
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  using SBT = StaticBonusType;

  public enum StaticBonusType {
    Silver = 0,
    Gold = 1,
    Platiunum = 2,
    Greatest = 3
  }
}
