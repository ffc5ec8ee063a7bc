/*
 * Extractor actions; BuyAndExtract aliases GoToMarket, so both are 1 and compare equal.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  public enum ExtractorActionType {
    Extract = 0,
    GoToMarket = 1,
    Destroy = 2,
    FreeExtract = 3,
    BuyAndExtract = GoToMarket
  }
}
