/*
 * Result code of a robbery; Success, its only member, is 0.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.Model.Base.Gameplay.Troops {
  using RS = RobberyStatus;

  public enum RobberyStatus {
    Success = 0
  }
}
