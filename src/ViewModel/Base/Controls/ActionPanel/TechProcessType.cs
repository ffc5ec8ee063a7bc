/*
 * Technology process kind; Update is implicitly 2.
 */
#region using


#endregion

namespace Assets.ViewModel.Base.Controls.ActionPanel {
  using TPT = TechProcessType;

  public enum TechProcessType {
    Research = 0,
    Discovering = 1,
    Update
  }
}
