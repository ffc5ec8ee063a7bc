/*
 * Troop category: regular, strategy, red or mutant, numbered 0 to 3.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  using TC = TroopCategory;

  public enum TroopCategory {
    Regular = 0,
    Strategy = 1,
    Red = 2,
    Mutant = 3
  }
}
