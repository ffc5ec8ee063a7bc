/*
 * Icon kind for a black market pack; only the first value is explicit, and the two technology
 * icons number 1 and 2.
 */
#region using

using UnityEngine;

using Assets.Model.Base.Common;
using Assets.Model.Common;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  using BMPIT = BlackMarketPackIconType;

  public enum BlackMarketPackIconType {
    UpgradeBuilding = 0,
    UpgradeTechnology1,
    UpgradeTechnology2
  }
}
