/*
 * Extractor kind: standard, destroyer, or free; values 0 to 2.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  using ET = ExtractorType;

  public enum ExtractorType {
    Extractor = 0,
    Destroyer = 1,
    FreeExtractor = 2
  }
}
