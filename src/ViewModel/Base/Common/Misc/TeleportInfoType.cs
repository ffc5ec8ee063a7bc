/*
 * Which teleport info to show: item info, a random or directed result, their time limits, or an
 * alliance city teleport.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  using TIT = TeleportInfoType;

  public enum TeleportInfoType {
    ItemInfo = 0,
    RandomTeleportResultInfo = 1,
    DirectTeleportResultInfo = 2,
    RandomTeleportTimeLimit = 3,
    DirectedTeleportTimeLimit = 4,
    AllianceCityTeleport = 5
  }
}
