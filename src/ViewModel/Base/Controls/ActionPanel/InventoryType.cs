/*
 * Inventory mode: upgrading (0) or powdering (1).
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Controls.ActionPanel {
  using ST = InventoryType;

  public enum InventoryType {
    Upgrading = 0,
    Powdering = 1
  }
}
