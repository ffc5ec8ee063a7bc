/*
 * Icon kind for an extractor, numbered 0 to 3.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  public enum ExtractorIconType {
    Lvl1To8 = 0,
    Lvl1To12 = 1,
    Destroyer = 2,
    FreeExtractor = 3
  }
}
