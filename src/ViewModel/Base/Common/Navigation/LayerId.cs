/*
 * Screen layers numbered from 0 (Ground) to 8 (WaitingView) without gaps.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Navigation {
  using LI = LayerId;

  public enum LayerId {
    Ground = 0,
    Navigation = 1,
    Forms = 2,
    Notification = 3,
    Wizard = 4,
    Popups = 5,
    Alerts = 6,
    ErrorAlerts = 7,
    WaitingView = 8
  }
}
