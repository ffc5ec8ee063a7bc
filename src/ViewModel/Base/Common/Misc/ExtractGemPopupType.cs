/*
 * Which gem extraction popup to show: no extractors, some extractors, or free extraction.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  public enum ExtractGemPopupType {
    NoExtractors = 0,
    ExtractorsExist = 1,
    FreeExtract = 2
  }
}
