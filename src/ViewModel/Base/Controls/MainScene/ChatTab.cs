/*
 * Chat channels: global and regional, followed by three alliance tabs.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Controls.MainScene {
  using CTN = ChatTab;

  public enum ChatTab {
    Global = 0,
    Regional = 1,
    Alliance = 2,
    AllianceMain = 3,
    AllianceTrusted = 4
  }
}
