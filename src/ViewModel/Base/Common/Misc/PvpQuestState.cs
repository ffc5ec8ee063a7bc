/*
 * PvP quest outcome; Completed and Failed alias Won and Lost, so each pair shares one value.
 */
#region using

using UnityEngine;

using Assets.Model.Base.Common;
using Assets.Model.Common;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  using PQS = PvpQuestState;

  public enum PvpQuestState {
    InProgress = 0,
    Won = 1,
    Lost = 2,
    Completed = Won,
    Failed = Lost
  }
}
